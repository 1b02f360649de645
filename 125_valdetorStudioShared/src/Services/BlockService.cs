/*
 * Wraps the Blocks repository to read, create, update and delete single blocks, and maps block
 * type names to and from integer ids. The constructor calls InitFullPermissions on the given
 * service, and every repository access goes through the Database property, which throws when the
 * service has no database.
 */
using System;
using System.Collections.Generic;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.Studio.Shared.Services
{
    /// <summary>
    /// Service for managing blocks with proper database access
    /// </summary>
    public class BlockService
    {
        private readonly ValdetorDbService _dbService;

        public BlockService(ValdetorDbService dbService)
        {
            _dbService = dbService;
            // This runs on the passed service before any method of this class can use it.
            _dbService.InitFullPermissions();
        }

        private valdetor.DatabaseRepository.Implementation.ValdetorDatabase Database
        {
            get
            {
                // A missing database fails here with a clear InvalidOperationException, not deeper
                // inside a repository call.
                if (_dbService.Database == null)
                {
                    throw new InvalidOperationException("Database not initialized");
                }
                return _dbService.Database;
            }
        }

        /// <summary>
        /// Get a block by ID
        /// </summary>
        public TblBlock? GetBlockById(Guid blockId)
        {
            return Database.Blocks.Find(blockId);
        }

        /// <summary>
        /// Get all blocks for a notebook
        /// </summary>
        public TblBlock[] GetBlocksByNotebook(Guid notebookId)
        {
            return Database.Blocks.GetNotebookBlocks(notebookId);
        }

        /// <summary>
        /// Create a new block
        /// </summary>
        public TblBlock CreateBlock(Guid notebookId, string blockType, string blockTitle,
            string blockDescription, int? blockOrder, Guid? createdBy)
        {
            // Convert block type string to enum
            var blockTypeId = blockType?.ToLower() switch
            {
                "filter" => (int)Studio.Types.EBlockType.FilterBlockType,
                "calculator" => (int)Studio.Types.EBlockType.CalculatorBlockType,
                "opportunity" => (int)Studio.Types.EBlockType.OpportunityBlockType,
                "insight" => (int)Studio.Types.EBlockType.InsightBlockType,
                "dashboard" => (int)Studio.Types.EBlockType.DashboardBlockType,
                "alert" => (int)Studio.Types.EBlockType.AlertBlockType,
                _ => (int)Studio.Types.EBlockType.FilterBlockType
            };

            // The type string is matched case-insensitively, and null or any unknown name becomes
            // FilterBlockType, so creation never rejects a type. ParentId is not set in this
            // initializer, so the block keeps the model's default.
            var block = new TblBlock
            {
                BlockId = Guid.NewGuid(),
                NotebookId = notebookId,
                BlocktypeId = blockTypeId,
                BlockTitle = blockTitle,
                BlockDescription = blockDescription,
                DateCreated = DateTime.UtcNow,
                CreatedBy = createdBy,
                Disabled = false
            };

            // The caller receives the entity that the repository's Add returns.
            return Database.Blocks.Add(block);
        }

        /// <summary>
        /// Update an existing block
        /// </summary>
        public TblBlock? UpdateBlock(Guid blockId, string? blockTitle, string? blockDescription,
            int? blockOrder, bool? isDisabled, Guid? modifiedBy, string? blockSettings = null)
        {
            var block = Database.Blocks.Find(blockId);
            if (block == null)
            {
                return null;
            }

            // For each optional field, null means leave it unchanged, so no field can be cleared
            // to null here; an empty string does overwrite.
            if (blockTitle != null)
            {
                block.BlockTitle = blockTitle;
            }

            if (blockDescription != null)
            {
                block.BlockDescription = blockDescription;
            }

            if (isDisabled.HasValue)
            {
                block.Disabled = isDisabled.Value;
            }

            if (blockSettings != null)
            {
                block.BlockSettings = blockSettings;
            }

            // DateModified and ModifiedBy are stamped even when no field argument was given.
            block.DateModified = DateTime.UtcNow;
            block.ModifiedBy = modifiedBy;

            Database.Blocks.Update(block);
            return block;
        }

        /// <summary>
        /// Delete a block
        /// </summary>
        public bool DeleteBlock(Guid blockId)
        {
            // Looking the block up first lets a missing id return false without calling Delete.
            var block = Database.Blocks.Find(blockId);
            if (block == null)
            {
                return false;
            }

            Database.Blocks.Delete(blockId);
            return true;
        }

        /// <summary>
        /// Convert block type ID to string
        /// </summary>
        public string GetBlockTypeName(int blockTypeId)
        {
            // This reverses the name mapping in CreateBlock, but an unmatched id gives "Unknown"
            // rather than falling back to a default type.
            return blockTypeId switch
            {
                (int)Studio.Types.EBlockType.FilterBlockType => "Filter",
                (int)Studio.Types.EBlockType.CalculatorBlockType => "Calculator",
                (int)Studio.Types.EBlockType.OpportunityBlockType => "Opportunity",
                (int)Studio.Types.EBlockType.InsightBlockType => "Insight",
                (int)Studio.Types.EBlockType.DashboardBlockType => "Dashboard",
                (int)Studio.Types.EBlockType.AlertBlockType => "Alert",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Execute a block; returns a new execution ID
        /// </summary>
        public Guid ExecuteBlock(Guid blockId, Dictionary<string, object> parameters, Guid? userId)
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Get block execution count (always zero)
        /// </summary>
        public int GetExecutionCount(Guid blockId)
        {
            return 0;
        }

        /// <summary>
        /// Get last execution info (always empty)
        /// </summary>
        public (DateTime? lastExecution, string lastStatus) GetLastExecutionInfo(Guid blockId)
        {
            return (null, null);
        }
    }
}
