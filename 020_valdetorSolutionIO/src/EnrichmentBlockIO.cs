/*
 * Saves enrichment blocks to the database's EnrichmentBlocks repository and rebuilds blocks from
 * stored rows. SaveBlock looks a row up by block id and either inserts a new row or hands off to
 * UpdateBlock, which checks HasBlockChanged and then copies fields with UpdateTblBlock before
 * writing. CleanUp deletes a notebook's rows whose ids are missing from a kept list, and
 * UpdateBlockExecutionStatus records run outcomes on existing rows. CopyBlock and
 * LoadEnrichmentBlock turn a stored row back into a block, creating its operator by matching the
 * stored operator name against type names in the loaded assemblies. The instance methods use
 * Database directly, so it has to be set first.
 */
using System;
using System.Collections.Generic;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.SuperLogging;
using valdetor.Actions;
using System.Linq;

namespace valdetor.SolutionIO
{
    public class EnrichmentBlockIO
    {
        /// <summary>
        /// Tenant identifier used when logging database actions.
        /// </summary>
        private Guid _tenantId;
        private ValdetorDatabase _database;
        private ActionLogScopedService _actionLog;

        /// <summary>
        /// Action log for tracking database changes.
        /// </summary>
        public ActionLogScopedService ActionLog
        {
            get { return _actionLog; }
            set { _actionLog = value; }
        }

        public Guid TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }

        public ValdetorDatabase Database
        {
            get { return _database; }
            set { _database = value; }
        }

        /// <summary>
        /// Constructor for backward compatibility.
        /// Creates an ActionLog internally without tenant ID.
        /// </summary>
        public EnrichmentBlockIO(ValdetorDatabase db) : this(Guid.Empty, db, null)
        {
        }

        /// <summary>
        /// Constructor for backward compatibility.
        /// Uses the given ActionLog without tenant ID.
        /// </summary>
        public EnrichmentBlockIO(ValdetorDatabase db, ActionLogScopedService actionLog) : this(Guid.Empty, db, actionLog)
        {
        }

        /// <summary>
        /// Primary constructor with explicit tenant ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID for action logging.</param>
        /// <param name="database">The database instance.</param>
        /// <param name="actionLog">The scoped action log for tracking database changes.</param>
        public EnrichmentBlockIO(Guid tenantId, ValdetorDatabase database, ActionLogScopedService actionLog)
        {
            // The two shorter constructors reach this one with Guid.Empty as the tenant, and the
            // first one also passes a null action log.
            Database = database;
            TenantId = tenantId;
            // Create an ActionLog when none is given.
            ActionLog = actionLog ?? new ActionLogScopedService();
        }

        /// <summary>
        /// The block's id decides between update and insert. Operator and Title are required up
        /// front only when inserting, because an update goes through HasBlockChanged, which checks
        /// Operator itself.
        /// </summary>
        public void SaveBlock (EnrichmentBlock block, Guid notebookId)
        {
            // EnrichmentBlockId is nullable and is read with .Value below, so a missing id fails
            // here before any database call.
            ArgumentNullException.ThrowIfNull(block.EnrichmentBlockId, nameof(block.EnrichmentBlockId));

            // Retrieve the existing block from the database if it exists - using EnrichmentBlocks table repository
            var tblBlock = Database.EnrichmentBlocks.Get(block.EnrichmentBlockId.Value);

            if (tblBlock != null)
            {
                UpdateBlock(block, tblBlock);
            }
            else
            {
                // A new row takes its OperatorName and OperatorSettings from the operator, so both
                // the operator and the title have to be present before the row is built.
                ArgumentNullException.ThrowIfNull(block.Operator, nameof(block.Operator));
                ArgumentNullException.ThrowIfNull(block.Title, nameof(block.Title));

                var dbBlock = new TblEnrichmentBlock()
                {
                    DateCreated = block.DateCreated,
                    BlockOrder = block.Order,
                    CreatedBy = block.CreatedBy,
                    DateModified = block.DateModified,
                    Description = block.Description,
                    EnrichmentBlockId = block.EnrichmentBlockId.Value,
                    EnrichmentNotebookId = notebookId,
                    ModifiedBy = block.ModifiedBy,
                    OperatorName = block.Operator.OperatorName,
                    OperatorSettings = block.Operator.SaveSettingsToString (),
                    Title = block.Title,
                    OperatorType = block.OperatorType,
                };
                Database.EnrichmentBlocks.Add(dbBlock);
                // The row's DateCreated is copied back after Add, so the block holds whatever
                // value the row has once it is stored.
                block.DateCreated = dbBlock.DateCreated;
            }
        }

        /// <summary>
        /// Writes only when HasBlockChanged finds a difference. ModifiedBy is not part of that
        /// check. A block whose only difference is ModifiedBy, for example, causes no write, and
        /// its DateModified stays the same.
        /// </summary>
        public void UpdateBlock (EnrichmentBlock block, TblEnrichmentBlock tblBlock)
        {
            if (HasBlockChanged(block, tblBlock))
            {
                UpdateTblBlock (block, tblBlock);
                tblBlock.ModifiedBy = block.ModifiedBy;
                // This replaces the timestamp UpdateTblBlock set, so the stored modification time
                // is taken just before Update.
                tblBlock.DateModified = DateTime.UtcNow;
                Database.EnrichmentBlocks.Update(tblBlock);
                if (tblBlock.DateModified != null)
                {
                    // Copies the stored modification time back so the caller's block matches the
                    // row.
                    block.DateModified = tblBlock.DateModified;
                }
            }
        }

        /// <summary>
        /// Every row of the notebook whose id is not in blockIds is deleted. For example, with rows
        /// A, B and C and blockIds [A, C], only B is removed. An empty list deletes all of the
        /// notebook's rows.
        /// </summary>
        public void CleanUp(List<Guid> blockIds, Guid notebookId)
        {
            var existingBlocks = Database.EnrichmentBlocks.GetBlocksInOrder(notebookId);
            foreach (var block in existingBlocks)
            {
                // List.Contains scans the list linearly, so the cost grows with rows times kept
                // ids.
                if (!blockIds.Contains(block.EnrichmentBlockId))
                {
                    Database.EnrichmentBlocks.Remove (block.EnrichmentBlockId);
                }
            }
        }

        /// <summary>
        /// Compares the fields that UpdateBlock persists and returns true at the first difference.
        /// Settings are compared last, so the operator is serialized only when every cheaper field
        /// already matches.
        /// </summary>
        private static bool HasBlockChanged(EnrichmentBlock block, TblEnrichmentBlock tblBlock)
        {
            ArgumentNullException.ThrowIfNull(block.Operator, nameof(block.Operator));

            if (tblBlock.OperatorName != block.Operator.OperatorName)
            {
                return true;
            }
            if (tblBlock.BlockOrder != block.Order)
            {
                return true;
            }
            if (tblBlock.OperatorType != block.OperatorType)
            {
                return true;
            }
            if (tblBlock.Description != block.Description)
            {
                return true;
            }
            if (tblBlock.Title != block.Title)
            {
                return true;
            }
            if (tblBlock.OperatorSettings != block.Operator.SaveSettingsToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies each differing field from the block onto the row and records an "Field: old to
        /// new" entry for each one. For example, order 2 becoming 5 adds "BlockOrder: 2 to 5". The
        /// row is changed in place and is not written here.
        /// </summary>
        private static WhatHasChangedResult UpdateTblBlock(EnrichmentBlock block, TblEnrichmentBlock tblBlock)
        {
            var changes = new WhatHasChangedResult();

            if (tblBlock.BlockOrder != block.Order)
            {
                changes.Changes.Add($"BlockOrder: {tblBlock.BlockOrder} to {block.Order}");
                tblBlock.BlockOrder = block.Order;
            }

            ArgumentNullException.ThrowIfNull(block.Operator, nameof(block.Operator));

            if (tblBlock.OperatorName != block.Operator.OperatorName)
            {
                changes.Changes.Add($"OperatorName: {tblBlock.OperatorName} to {block.Operator.OperatorName}");

                ArgumentNullException.ThrowIfNull(block.OperatorName, nameof(block.OperatorName));
                tblBlock.OperatorName = block.OperatorName;
            }

            if (tblBlock.OperatorType != block.OperatorType)
            {
                changes.Changes.Add($"OperatorType: {tblBlock.OperatorType} to {block.OperatorType}");
                tblBlock.OperatorType = block.OperatorType;
            }

            // SaveSettingsToString is called again for the message and for the assignment, so a
            // differing operator is serialized three times.
            if (tblBlock.OperatorSettings != block.Operator.SaveSettingsToString())
            {
                changes.Changes.Add($"OperatorSettings: {tblBlock.OperatorSettings} to {block.Operator.SaveSettingsToString()}");
                tblBlock.OperatorSettings = block.Operator.SaveSettingsToString();
            }

            if (tblBlock.Title != block.Title)
            {
                changes.Changes.Add($"Title: {tblBlock.Title} to {block.Title}");
                // This check runs after the earlier fields have already been copied, so a null
                // Title throws with the row partly updated.
                ArgumentNullException.ThrowIfNull(block.Title, nameof(block.Title));
                tblBlock.Title = block.Title;
            }

            if (tblBlock.Description != block.Description)
            {
                changes.Changes.Add($"Description: {tblBlock.Description} to {block.Description}");
                tblBlock.Description = block.Description;
            }

            if (tblBlock.ModifiedBy != block.ModifiedBy)
            {
                changes.Changes.Add($"ModifiedBy: {tblBlock.ModifiedBy} to {block.ModifiedBy}");
                tblBlock.ModifiedBy = block.ModifiedBy;
                tblBlock.DateModified = DateTime.UtcNow;
            }

            // DateModified is set to the current UTC time whether or not any field differed.
            tblBlock.DateModified = DateTime.UtcNow;

            return changes;
        }

        /// <summary>
        /// Returns the fixed value 8 for any non-null block. Only null reaches the exception.
        /// </summary>
        public static int GetBlockTypeId(EnrichmentBlock block)
        {
            if (block != null)
            {
                // return the BlockTypeId for EnrichmentBlock
                return 8;
            }

            throw new ArgumentException($"{block} is not a valid type");
        }

        /// <summary>
        /// Each result is handled in its own try block, so a failure on one block is logged and the
        /// remaining results are still processed.
        /// </summary>
        public void UpdateBlockExecutionStatus(List<BlockExecuteResult> executeResults)
        {
            foreach (var result in executeResults)
            {
                try
                {
                    var tblBlock = Database.EnrichmentBlocks.Get(result.EnrichmentBlockId);
                    // Results whose block has no row are skipped without a log entry.
                    if (tblBlock != null)
                    {
                        // An error takes precedence over a warning. HasError and HasWarning both
                        // true gives "Error", and both false gives "Success".
                        tblBlock.LastExecutionStatus = result.HasError ? "Error" : result.HasWarning ? "Warning" : "Success";
                        // The error text is overwritten on every run, including successful ones,
                        // with whatever CombinedErrorText holds.
                        tblBlock.LastErrorMessage = result.CombinedErrorText;
                        tblBlock.LastExecuted = DateTime.UtcNow;
                        Database.EnrichmentBlocks.Update(tblBlock);
                    }
                }
                catch (Exception innerEx)
                {
                    Log.Error(innerEx, $"Failed to update execution status for block {result.EnrichmentBlockId}");
                }
            }
        }

        public void CopyBlock(Guid sourceEnrichmentBlockId, ValdetorEnrichmentNotebook targetNotebook, Guid? createdBy)
        {
            if (targetNotebook == null)
            {
                throw new ArgumentNullException(nameof(targetNotebook));
            }

            // The repository creates the copied row under the target notebook's id. That row is
            // then loaded and appended to the in-memory notebook, so the stored and in-memory
            // notebooks both gain the block.
            var copyBlock = Database.EnrichmentBlocks.CopyBlock(sourceEnrichmentBlockId, targetNotebook.EnrichmentNotebookId, createdBy);

            if (copyBlock == null)
            {
                throw new ArgumentNullException(nameof(copyBlock));
            }

            targetNotebook.AddLast(LoadEnrichmentBlock(copyBlock));
        }

        /// <summary>
        /// Builds a block from a row. The operator is created from the stored name and then given
        /// its stored settings, and a missing operator type stops the load with an
        /// ArgumentException.
        /// </summary>
        internal EnrichmentBlock LoadEnrichmentBlock(TblEnrichmentBlock tblBlock)
        {
            if (tblBlock == null)
            {
                throw new ArgumentNullException(nameof(tblBlock));
            }

            var operatorBlock = GenerateOperator(tblBlock);

            if (operatorBlock == null)
            {
                throw new ArgumentException("Unable to create operator for the block");
            }

            // A null settings column is passed as empty text, so the operator's loader always
            // receives a string.
            operatorBlock.LoadSettingsFromText(tblBlock.OperatorSettings ?? string.Empty);

            return new EnrichmentBlock()
            {
                CreatedBy = tblBlock.CreatedBy,
                DateCreated = tblBlock.DateCreated,
                DateModified = tblBlock.DateModified,
                Description = tblBlock.Description ?? string.Empty,
                EnrichmentBlockId = tblBlock.EnrichmentBlockId,
                ModifiedBy = tblBlock.ModifiedBy,
                Order = tblBlock.BlockOrder,
                Title = tblBlock.Title,
                OperatorName = tblBlock.OperatorName,
                OperatorType = tblBlock.OperatorType,
                Operator = operatorBlock,
                LastExecutionStatus = tblBlock.LastExecutionStatus,
                LastErrorMessage = tblBlock.LastErrorMessage,
                LastExecuted = tblBlock.LastExecuted
            };
        }

        /// <summary>
        /// Scans every loaded assembly and compares only the simple type name, without the
        /// namespace, so the first matching type found wins. If that type does not implement
        /// IEnrichmentOperator, the as cast yields null and the search ends there. CreateInstance
        /// needs a public parameterless constructor. A null OperatorName matches no type, so the
        /// method returns null.
        /// </summary>
        private IEnrichmentOperator GenerateOperator(TblEnrichmentBlock tblBlock)
        {
            var typeName = tblBlock?.OperatorName;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var types = assembly.GetTypes();
                foreach (var type in types)
                {
                    if (type.Name == typeName)
                    {
                        return Activator.CreateInstance(type) as IEnrichmentOperator;
                    }
                }
            }
            return null;
        }
    }
}
