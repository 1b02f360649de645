/*
 * Converts notebook blocks between the engine's BaseBlock subclasses and TblBlock database rows,
 * and copies blocks between notebooks. Saving looks a block up by id: a missing row is inserted,
 * while an existing row is compared field by field and written back only when something differs.
 * Loading picks the subclass from the stored type id and rebuilds the block's operator. It does
 * this by finding a loaded type whose simple name equals the stored operator name, creating it by
 * reflection and then applying the stored settings string. Copying clones rows under fresh ids and
 * rewrites their parent ids through an old-to-new id map. All database access goes through the db
 * property passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using valdetor.Actions;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.SolutionIO.Enums;
using valdetor.SolutionIO.Helpers;
using valdetor.SuperLogging;
using Serilog;


namespace valdetor.SolutionIO
{
    /// <summary>
    /// Holds a database handle, a tenant id and an action log service for one unit of work. The
    /// static conversion and operator-creation methods need none of that instance state.
    /// </summary>
    public class BlockIO
    {

        /// <summary>
        /// Uses Guid.Empty as the tenant id for callers that do not work under a specific tenant.
        /// </summary>
        public BlockIO(ValdetorDatabase db) : this(Guid.Empty, db)
        {

        }

        /// <summary>
        /// The database handle and tenant id are stored as given, with no null check on the
        /// database.
        /// </summary>
        public BlockIO(Guid tenantId, ValdetorDatabase database)
        {
            this.db = database;
            TenantId = tenantId;

            // In a constructor the auto-property has not been assigned yet, so this always creates
            // a new log service for the instance; callers can replace it through the setter
            // afterwards.
            if (ActionLog == null)
            {
                ActionLog = new ActionLogScopedService();
            }
        }

        /// <summary>
        /// Used by CopyBlocks to record the start and the success or error outcome of the copy.
        /// </summary>
        public ActionLogScopedService ActionLog { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// Every read and write in the instance methods goes through this handle's Blocks
        /// repository.
        /// </summary>
        public ValdetorDatabase db { get; set; }

        /// <summary>
        /// Removes a block that has been deleted.
        /// </summary>
        /// <param name="block">The block to remove</param>
        public void RemoveBlock(TblBlock block)
        {
            // Looks the row up by the given block's id, so deleting an id that has no row does
            // nothing.
            var tblBlock = db.Blocks.Find(block.BlockId);
            if (tblBlock != null)
            {
                db.Blocks.Delete(block.BlockId);
            }
        }

        /// <summary>
        /// Saves a block.
        /// </summary>
        /// <param name="block">The block to save</param>
        public void SaveBlock(BaseBlock block, Guid notebookId)
        {
            // Should not save to database - skip
            if (block.DontSaveToDatabase)
            {
                // Returns before any lookup, so such blocks are neither inserted nor updated.
                return;
            }

            // An existing row goes to UpdateBlock, which writes only if HasBlockChanged finds a
            // difference; the insert path below is reached only for ids with no row.
            var tblBlock = db.Blocks.Find(block.BlockId);
            if (tblBlock != null)
            {
                UpdateBlock(block, tblBlock);
                return;
            }

            // A new row needs a title and a parent, and both checks throw before anything is
            // written; a block with no parent therefore cannot be inserted through this method.
            ArgumentNullException.ThrowIfNull(block.Title);
            ArgumentNullException.ThrowIfNull(block.ParentBlock);

            // BlocktypeId comes from GetBlockTypeId, so an unsupported subclass throws here before
            // Add. EmailFrequency is stored as the enum member name, which
            // CreateValdetorBlockFromDatabaseBlock parses back with TryParse.
            tblBlock = new TblBlock
            {
                BlockTitle = block.Title ?? "",
                BlockDescription = block.Description,
                BlockId = block.BlockId,
                BlockOperatorName = block.GetOperatorTypeName(),
                BlockSettings = block.SaveOperatorSettingsToString(),
                BlocktypeId = GetBlockTypeId(block),
                NotebookId = notebookId,
                ParentId = block.ParentBlock.BlockId,
                CreatedBy = block.CreatedByUserId,
                BlockTemplateId = block.TemplateId,
                DisplaySettings = block.DisplaySettings,
                AutoTitle = block.AutoTitle,
                ImportanceScore = block.ImportanceScore,
                ImportanceScoreDefault = block.ImportanceScoreDefault,
                EmailFrequency = Enum.GetName(block.EmailFrequency),
                EmailSettings = block.EmailSettings,
                CopiedFromId = block.CopiedFromId
            };

            db.Blocks.Add(tblBlock);

            // Get DateCreated and CreatedByUserDisplayName populated into the object
            block.DateCreated = tblBlock.DateCreated;

            // The display name is copied only when the navigation is present and non-empty;
            // otherwise the block keeps whatever value it already had.
            if (tblBlock.CreatedByNavigation != null && !string.IsNullOrEmpty(tblBlock.CreatedByNavigation.DisplayName))
            {
                block.CreatedByUserDisplayName = tblBlock.CreatedByNavigation.DisplayName;
            }
        }

        /// <summary>
        /// Maps a block subclass to its stored type id. Any other subclass throws
        /// ArgumentException, so new block kinds must be added here, in HasBlockChanged, in
        /// UpdateTblBlock and in CreateValdetorBlockFromDatabaseBlock.
        /// </summary>
        public static int GetBlockTypeId(BaseBlock block)
        {
            // The checks run in this order and the first matching subclass decides the id.
            if (block is FilterBlock)
            {
                return TblBlock.Filter;
            }

            if (block is CalculatorBlock)
            {
                return TblBlock.Calculator;
            }

            if (block is DashboardBlock)
            {
                return TblBlock.SelectorDashBoard;
            }

            if (block is OpportunityBlock)
            {
                return TblBlock.KPI;
            }

            if (block is DataInsightBlock)
            {
                return TblBlock.IntelligentKPIBlock;
            }

            if (block is AlertBlock)
            {
                return TblBlock.Alert;
            }

            throw new ArgumentException($"{block} is not a valid type");
        }

        /// <summary>
        /// Only a detected difference leads to a write, a new modified date and a new modifying
        /// user, so saving an unchanged block leaves the row untouched.
        /// </summary>
        public void UpdateBlock(BaseBlock block, TblBlock tblBlock)
        {
            var blockChanged = HasBlockChanged(block, tblBlock);

            if (blockChanged)
            {
                // Copies the differing fields into the tracked row. The list of changes that
                // UpdateTblBlock returns is not kept here.
                UpdateTblBlock(block, tblBlock);
                tblBlock.ModifiedBy = block.ModifiedByUserId;
                // Overwrites the timestamp that UpdateTblBlock has just set, so the stored value
                // is the one taken here.
                tblBlock.DateModified = DateTime.UtcNow;
                db.Blocks.Update(tblBlock);

                // Populate the modified date and the modifying user's display name
                if (tblBlock.DateModified.HasValue)
                {
                    // Copies the new modification time back so the in-memory block matches the row
                    // without a reload.
                    block.DateModified = tblBlock.DateModified;
                }

                if (tblBlock.ModifiedByNavigation != null && !string.IsNullOrEmpty(tblBlock.ModifiedByNavigation.DisplayName))
                {
                    block.ModifiedByUserDisplayName = tblBlock.ModifiedByNavigation.DisplayName;
                }
            }
        }

        /// <summary>
        /// Checks the same fields in the same order as UpdateTblBlock and returns true at the first
        /// difference. String fields are compared with ordinal equality, so for example a title
        /// changed only in letter case counts as a change.
        /// </summary>
        private bool HasBlockChanged(BaseBlock block, TblBlock tblBlock)
        {
            if (tblBlock.BlockOperatorName != block.GetOperatorTypeName())
            {
                return true;
            }

            if (tblBlock.BlockDescription != block.Description)
            {
                return true;
            }

            if (tblBlock.BlockTitle != block.Title)
            {
                return true;
            }

            if (tblBlock.BlockTemplateId != block.TemplateId)
            {
                return true;
            }

            if (tblBlock.DisplaySettings != block.DisplaySettings)
            {
                return true;
            }

            // The settings are serialized again on every call, so any change in the serialized
            // text counts as a difference, even if it changes nothing else.
            if (tblBlock.BlockSettings != block.SaveOperatorSettingsToString())
            {
                return true;
            }

            // This throws only when every earlier field matches; a block whose title differs
            // returns true before the parent is checked.
            ArgumentNullException.ThrowIfNull(block.ParentBlock);
            if (tblBlock.ParentId != block.ParentBlock.BlockId)
            {
                return true;
            }

            if (tblBlock.AutoTitle != block.AutoTitle)
            {
                return true;
            }

            if (tblBlock.Disabled != block.Disabled)
            {
                return true;
            }

            if (tblBlock.ImportanceScore != block.ImportanceScore)
            {
                return true;
            }

            if (tblBlock.ImportanceScoreDefault != block.ImportanceScoreDefault)
            {
                return true;
            }

            // The row holds the enum member name, so both sides are compared as strings.
            if (tblBlock.EmailFrequency != Enum.GetName(block.EmailFrequency))
            {
                return true;
            }

            if (tblBlock.DisabledBy != block.DisabledByUserId)
            {
                return true;
            }

            if (tblBlock.DisabledReason != block.DisabledReason)
            {
                return true;
            }

            if (tblBlock.EmailSettings != block.EmailSettings)
            {
                return true;
            }

            // These checks cover five subclasses, and each compares the stored id with the one
            // GetBlockTypeId would give for that subclass.
            if (block is FilterBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.Filter)
                {
                    return true;
                }
            }
            if (block is CalculatorBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.Calculator)
                {
                    return true;
                }
            }
            if (block is DashboardBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.SelectorDashBoard)
                {
                    return true;
                }
            }
            if (block is OpportunityBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.KPI)
                {
                    return true;
                }
            }
            if (block is DataInsightBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.IntelligentKPIBlock)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each field that differs, it records a line such as "BlockTitle: Sales to Revenue" in
        /// the result and then copies the block's value into the row. Nothing is saved here;
        /// UpdateBlock does the database update afterwards.
        /// </summary>
        private WhatHasChangedResult UpdateTblBlock(BaseBlock block, TblBlock tblBlock)
        {
            var changed = new WhatHasChangedResult();

            if (tblBlock.BlockOperatorName != block.GetOperatorTypeName())
            {
                changed.Changes.Add("BlockOperatorName: " + tblBlock.BlockOperatorName + " to " + block.GetOperatorTypeName());
                tblBlock.BlockOperatorName = block.GetOperatorTypeName();
            }

            if (tblBlock.BlockDescription != block.Description)
            {
                changed.Changes.Add("BlockDescription: " + tblBlock.BlockDescription + " to " + block.Description);
                tblBlock.BlockDescription = block.Description;
            }

            // A null title throws here, after the operator name and description may already have
            // been copied into the row.
            ArgumentNullException.ThrowIfNull(block.Title);

            if (tblBlock.BlockTitle != block.Title)
            {
                changed.Changes.Add("BlockTitle: " + tblBlock.BlockTitle + " to " + block.Title);
                tblBlock.BlockTitle = block.Title;
            }

            if (tblBlock.BlockTemplateId != block.TemplateId)
            {
                changed.Changes.Add("BlockTemplateId: " + tblBlock.BlockTemplateId + " to " + block.TemplateId);
                tblBlock.BlockTemplateId = block.TemplateId;
            }

            if (tblBlock.DisplaySettings != block.DisplaySettings)
            {
                changed.Changes.Add("DisplaySettings: " + tblBlock.DisplaySettings + " to " + block.DisplaySettings);
                tblBlock.DisplaySettings = block.DisplaySettings;
            }

            if (tblBlock.BlockSettings != block.SaveOperatorSettingsToString())
            {
                changed.Changes.Add("BlockSettings: " + tblBlock.BlockSettings + " to " + block.SaveOperatorSettingsToString());
                // Serializes a third time, so the stored text is the block's settings as they
                // stand at this call.
                tblBlock.BlockSettings = block.SaveOperatorSettingsToString();
            }

            // As in HasBlockChanged, a block with no parent cannot be updated.
            ArgumentNullException.ThrowIfNull(block.ParentBlock);
            if (tblBlock.ParentId != block.ParentBlock.BlockId)
            {
                // The log label says ParentGuid, while the field written is ParentId.
                changed.Changes.Add("ParentGuid: " + tblBlock.ParentId + " to " + block.ParentBlock.BlockId);
                tblBlock.ParentId = block.ParentBlock.BlockId;
            }

            if (tblBlock.AutoTitle != block.AutoTitle)
            {
                changed.Changes.Add("AutoTitle: " + tblBlock.AutoTitle + " to " + block.AutoTitle);
                tblBlock.AutoTitle = block.AutoTitle;
            }

            if (tblBlock.Disabled != block.Disabled)
            {
                changed.Changes.Add("Disabled: " + tblBlock.Disabled + " to " + block.Disabled);
                tblBlock.Disabled = block.Disabled;
            }

            if (tblBlock.ImportanceScore != block.ImportanceScore)
            {
                changed.Changes.Add("ImportanceScore: " + tblBlock.ImportanceScore + " to " + block.ImportanceScore);
                tblBlock.ImportanceScore = block.ImportanceScore;
            }

            if (tblBlock.ImportanceScoreDefault != block.ImportanceScoreDefault)
            {
                changed.Changes.Add("ImportanceScoreDefault: " + tblBlock.ImportanceScoreDefault + " to " + block.ImportanceScoreDefault);
                tblBlock.ImportanceScoreDefault = block.ImportanceScoreDefault;
            }

            if (tblBlock.EmailFrequency != Enum.GetName(block.EmailFrequency))
            {
                // The logged new value uses the enum's default string form, while the row stores
                // Enum.GetName of the same value.
                changed.Changes.Add("EmailFrequency: " + tblBlock.EmailFrequency + " to " + block.EmailFrequency);
                tblBlock.EmailFrequency = Enum.GetName(block.EmailFrequency);
            }

            if (tblBlock.DisabledBy != block.DisabledByUserId)
            {
                changed.Changes.Add("DisabledBy: " + tblBlock.DisabledBy + " to " + block.DisabledByUserId);
                tblBlock.DisabledBy = block.DisabledByUserId;
            }

            if (tblBlock.DisabledReason != block.DisabledReason)
            {
                changed.Changes.Add("DisabledReason: " + tblBlock.DisabledReason + " to " + block.DisabledReason);
                tblBlock.DisabledReason = block.DisabledReason;
            }

            if (tblBlock.EmailSettings != block.EmailSettings)
            {
                changed.Changes.Add("EmailSettings: " + tblBlock.EmailSettings + " to " + block.EmailSettings);
                tblBlock.EmailSettings = block.EmailSettings;
            }

            if (block is FilterBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.Filter)
                {
                    changed.Changes.Add("BlocktypeId: " + tblBlock.BlocktypeId + " to " + TblBlock.Filter);
                    tblBlock.BlocktypeId = TblBlock.Filter;
                }
            }
            if (block is CalculatorBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.Calculator)
                {
                    changed.Changes.Add("BlocktypeId: " + tblBlock.BlocktypeId + " to " + TblBlock.Calculator);
                    tblBlock.BlocktypeId = TblBlock.Calculator;
                }
            }
            if (block is DashboardBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.SelectorDashBoard)
                {
                    changed.Changes.Add("BlocktypeId: " + tblBlock.BlocktypeId + " to " + TblBlock.SelectorDashBoard);
                    tblBlock.BlocktypeId = TblBlock.SelectorDashBoard;
                }
            }
            if (block is OpportunityBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.KPI)
                {
                    changed.Changes.Add("BlocktypeId: " + tblBlock.BlocktypeId + " to " + TblBlock.KPI);
                    tblBlock.BlocktypeId = TblBlock.KPI;
                }
            }
            if (block is DataInsightBlock)
            {
                if (tblBlock.BlocktypeId != TblBlock.IntelligentKPIBlock)
                {
                    changed.Changes.Add("BlocktypeId: " + tblBlock.BlocktypeId + " to " + TblBlock.IntelligentKPIBlock);
                    tblBlock.BlocktypeId = TblBlock.IntelligentKPIBlock;
                }
            }

            // UpdateBlock sets DateModified again right after this call returns.
            tblBlock.DateModified = DateTime.UtcNow;

            return changed;
        }


        /// <summary>
        /// Creates a Valdetor block from a database block
        /// </summary>
        /// <param name="tblBlock">The database block to use to generate the block</param>
        public static BaseBlock CreateValdetorBlockFromDatabaseBlock(TblBlock tblBlock)
        {
            // Every branch of the switch either assigns a new block here or throws, so it is
            // non-null once the switch ends.
            BaseBlock? notebookBlock = null;

            // The operator name is required for every type id, including the KPI and
            // IntelligentKPIBlock branches, which never use it.
            ArgumentNullException.ThrowIfNull(tblBlock.BlockOperatorName);

            //We need to generate the correct block based on the type
            switch (tblBlock.BlocktypeId)
            {
                // Rows whose type id is the plain base block value are loaded as filter blocks.
                case (int)BlockTypeEnum.BaseBlock:
                case TblBlock.Filter:
                    // The filter is created from the operator name before the settings are
                    // applied, so the settings are loaded onto a block that already has its
                    // operator.
                    var filterBlock = new FilterBlock
                    {
                        Filter = GenerateFilter(tblBlock.BlockOperatorName),
                    };

                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        // Null or empty settings leave the block with the operator's own default
                        // state.
                        filterBlock.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }

                    notebookBlock = filterBlock;
                    break;

                case TblBlock.Calculator:
                    var calculatorBlock = new CalculatorBlock
                    {
                        Calculator = GenerateCalculator(tblBlock.BlockOperatorName),
                    };
                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        calculatorBlock.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }
                    notebookBlock = calculatorBlock;
                    break;

                case TblBlock.SelectorDashBoard:
                    var dashBlock = new DashboardBlock()
                    {
                        DataSelector = (dynamic)GenerateSelector(tblBlock.BlockOperatorName),
                    };
                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        dashBlock.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }
                    notebookBlock = dashBlock;
                    break;

                case TblBlock.KPI:
                    // KPI blocks have no named operator to create, so the settings string is their
                    // only source of state.
                    var opportunityBlockClone = new OpportunityBlock();

                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        opportunityBlockClone.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }

                    notebookBlock = opportunityBlockClone;
                    break;

               case TblBlock.IntelligentKPIBlock:
                    var dataInsightLoadBlock = new DataInsightBlock();

                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        dataInsightLoadBlock.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }

                    notebookBlock = dataInsightLoadBlock;
                    break;
                case TblBlock.Alert:
                    // The alert operator is found by name in the same reflective way as filters
                    // and calculators.
                    var alertBlockClone = new AlertBlock()
                    {
                        AlertOperator = GenerateAlertOperator(tblBlock.BlockOperatorName),
                    };

                    // If we have settings then apply them
                    if (!string.IsNullOrEmpty(tblBlock.BlockSettings))
                    {
                        alertBlockClone.LoadOperatorSettingsFromString(tblBlock.BlockSettings);
                    }

                    notebookBlock = alertBlockClone;
                    break;
                default:
                    {
                        // Any unrecognised type id throws, so a row with a new type id fails to
                        // load until a case is added here.
                        throw new ArgumentException($"{tblBlock.BlocktypeId} is invalid type");
                    }
            }

            // Now use all the generic fields
            notebookBlock.BlockId = tblBlock.BlockId;

            // These generic fields are copied the same way whatever subclass the switch produced.
            notebookBlock.Description = tblBlock.BlockDescription;

            notebookBlock.Title = tblBlock.BlockTitle;


            notebookBlock.TemplateId = tblBlock.BlockTemplateId;

            notebookBlock.DisplaySettings = tblBlock.DisplaySettings;

            notebookBlock.AutoTitle = tblBlock.AutoTitle;

            notebookBlock.Disabled = tblBlock.Disabled;
            notebookBlock.DisabledByUserId = tblBlock.DisabledBy;
            notebookBlock.DisabledReason = tblBlock.DisabledReason;


            //Use the string value because that way an invalid value (from the new db) won't break the import
            notebookBlock.ImportanceScore = tblBlock.ImportanceScore;
            notebookBlock.ImportanceScoreDefault = tblBlock.ImportanceScoreDefault;
            // If the stored text is null or not a member name, parsing fails and the block keeps
            // the frequency its constructor gave it. Enum.TryParse also accepts numeric text such
            // as "2".
            if (Enum.TryParse<EmailFrequencyEnum>(tblBlock.EmailFrequency, out var frequency))
            {
                notebookBlock.EmailFrequency = frequency;
            }

            notebookBlock.DateCreated = tblBlock.DateCreated;
            // fail safely if CreatedByNavigation is null
            if (tblBlock.CreatedByNavigation != null)
            {
                // The creator id is taken from the navigation, not from the row's CreatedBy
                // column, so it stays unset when the navigation is not loaded.
                notebookBlock.CreatedByUserId = tblBlock.CreatedByNavigation.UserId;
                notebookBlock.CreatedByUserDisplayName = tblBlock.CreatedByNavigation.DisplayName;
            }
            notebookBlock.DateModified = tblBlock.DateModified;
            // fail safely if ModifiedByNavigation is null
            if (tblBlock.ModifiedByNavigation != null)
            {
                // Likewise, the modifier id and name are filled only when the modifying user's
                // navigation is present on the row.
                notebookBlock.ModifiedByUserId = tblBlock.ModifiedByNavigation.UserId;
                notebookBlock.ModifiedByUserDisplayName = tblBlock.ModifiedByNavigation.DisplayName;
            }

            notebookBlock.EmailSettings = tblBlock.EmailSettings;
            return notebookBlock;
        }

        /// <summary>
        /// Generates a calculator with a given name from the Valdetor Engine
        /// </summary>
        /// <param name="blockOperatorName">The calculator to generate</param>
        public static object GenerateCalculator(string blockOperatorName)
        {
            var calc = new CalculatorActivityFrequency();

            // Our reflection to find the calculator we need
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Every type in every assembly loaded in the current AppDomain is scanned.
                // Matching uses the simple type name with no namespace, so the first match in
                // enumeration order is the one used.
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName)
                    {
                        // Activator.CreateInstance(Type) needs a public parameterless constructor;
                        // an abstract type or one without such a constructor makes it throw.
                        var result = (object?)Activator.CreateInstance(type);
                        if (result == null)
                            throw new ArgumentException("Couldn't generate calculator: " + blockOperatorName);
                        else
                            return result;
                    }
                }
            }

            // Reached only when no loaded type has the given name.
            throw new ArgumentException("Couldn't generate calculator: " + blockOperatorName);
        }

        /// <summary>
        /// Generates a selector with a given name from the Valdetor Engine
        /// </summary>
        /// <param name="blockOperatorName">The selector to generate</param>
        public static object GenerateSelector(string blockOperatorName)
        {
            // Our reflection to find the selector we need
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Uses the same name-based scan as GenerateCalculator; the result is returned as
                // an object and cast by the caller.
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName)
                    {
                        var result = (object?)Activator.CreateInstance(type);
                        if (result == null)
                            throw new ArgumentException("Couldn't generate selector: " + blockOperatorName);
                        else
                            return result;
                    }
                }
            }

            throw new ArgumentException("Couldn't generate selector: " + blockOperatorName);
        }

        /// <summary>
        /// Generates a fitler with a gvien name from the Valdetor Engine
        /// </summary>
        /// <param name="blockOperatorName">The filter to generate</param>
        public static IFilter GenerateFilter(string blockOperatorName)
        {
            //We need to manually handle this one because it doesn't have a class
            if (blockOperatorName == "SuperCaseView")
            {
                // This name is mapped to a pass-through filter directly, without a reflective
                // lookup.
                return (new PassThroughFilter());
            }

            var calc = new CalculatorActivityFrequency();

            // Our reflection to find the filter we need
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName)
                    {
                        // A found type that does not implement IFilter makes the cast below throw
                        // InvalidCastException, not ArgumentException.
                        var result = (object?)Activator.CreateInstance(type);
                        if (result == null)
                            throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
                        else
                            return (IFilter)result;
                    }
                }
            }

            throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
        }



        /// <summary>
        /// Generates an alert operator with a given name from the Valdetor Engine
        /// </summary>
        /// <param name="blockOperatorName">The alert operator to generate</param>
        public static AlertOperatorBase GenerateAlertOperator(string blockOperatorName)
        {
            _ = new CalculatorActivityFrequency();

            // Our reflection to find the alert operator we need
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.Name == blockOperatorName)
                    {
                        var result = (object?)Activator.CreateInstance(type);
                        if (result == null)
                        {
                            throw new ArgumentException("Couldn't generate alert: " + blockOperatorName);
                        }

                        // As with filters, a type with the matching name that does not derive from
                        // AlertOperatorBase fails this cast with InvalidCastException.
                        return (AlertOperatorBase)result;
                    }
                }
            }

            throw new ArgumentException("Couldn't generate filter: " + blockOperatorName);
        }

        /// <summary>
        /// Copies every block of a notebook into a new notebook under new ids and rewrites parent
        /// links through an old-to-new id map, which is also passed to mappingAction. Any exception
        /// is logged as an error and then rethrown to the caller.
        /// </summary>
        internal ICollection<TblBlock> CopyBlocks(Guid notebookToCopy, Guid newNotebookId, Guid userId, Guid sourceMainAnalysisId, Guid destinationMainAnalysisId,
                Action<Dictionary<Guid, Guid>> mappingAction, Dictionary<CopyEvent, IProgress<int>> trackedProgress = null)
        {

            // The log entry is closed with a success outcome only on the non-null path below, and
            // with an error outcome in the catch block.
            var actionLog = ActionLog.StartLogAction("Copy", "BlockIO.CopyBlock", "Block");
            try
            {
                IProgress<int> blockCopyProgress = null;
                // Progress is reported only when the caller registered a reporter under
                // CopyEvent.Block; reports go to 0 at the start and to 100 at the end.
                if (trackedProgress != null && trackedProgress.ContainsKey(CopyEvent.Block))
                {
                    blockCopyProgress = trackedProgress[CopyEvent.Block];
                    blockCopyProgress?.Report(0);
                }

                // Loads every block row of the source notebook; each one is cloned below.
                var existingBlocks = db.Blocks.GetNotebookBlocks(notebookToCopy);
                var results = new List<TblBlock>();

                if (existingBlocks != null)
                {
                    var blockCount = existingBlocks.Count() > 0 ? 100 / existingBlocks.Count() : 0;

                    // The map is seeded with the main analysis ids, so a block whose parent is the
                    // source main analysis is re-pointed to the destination one by
                    // ResetParentBlock.
                    var blockMapping = new Dictionary<Guid, Guid>
                    {
                        {
                            sourceMainAnalysisId,
                            destinationMainAnalysisId
                        }
                    };

                    foreach (var block in existingBlocks)
                    {
                        // Each clone starts from the source row's values and then gets a fresh id,
                        // the copying user as creator, the new notebook, and no modifier, modified
                        // date or navigation objects.
                        var newBlock = block.ShallowCopy();
                        newBlock.BlockId = Guid.NewGuid();
                        newBlock.CreatedBy = userId;
                        newBlock.NotebookId = newNotebookId;
                        newBlock.ModifiedBy = null;
                        newBlock.DateModified = null;
                        newBlock.CreatedByNavigation = null;
                        newBlock.ModifiedByNavigation = null;

                        // Checks for the freshly generated id, which is never a key yet, so the
                        // source id is always added. A repeated source id would make Add throw,
                        // and the catch below would then log and rethrow it.
                        if (!blockMapping.ContainsKey(newBlock.BlockId))
                        {
                            blockMapping.Add(block.BlockId, newBlock.BlockId);
                        }

                        results.Add(newBlock);
                    }
                    // Parents are rewritten only after the loop, so every new id is already in the
                    // map even when a child comes before its parent in the source order.
                    ResetParentBlock(results, blockMapping);
                    // All clones are added in one call, after their parent ids have already been
                    // rewritten.
                    db.Blocks.AddAll(results);
                    blockCopyProgress?.Report(100);

                    if (mappingAction != null)
                    {
                        // The caller gets the full old-to-new id map, main analysis pair included,
                        // after the rows have been added.
                        mappingAction(blockMapping);
                    }
                    ActionLog.OutcomeSuccess(actionLog);
                    return results;
                }

                // If the repository returned no block list, progress still reaches 100, no mapping
                // callback runs, and an empty list is returned.
                blockCopyProgress?.Report(100);
            }
            catch (Exception exception)
            {
                // The error is recorded on the log entry and then rethrown, so callers still see
                // the original exception.
                ActionLog.OutcomeError(actionLog, exception);
                throw;
            }

            return new List<TblBlock>();
        }

        /// <summary>
        /// Example: with the map {M→M', A→A', B→B'}, a copy whose parent is A gets A', and one
        /// whose parent is M gets M'. A parent id missing from the map is left unchanged.
        /// </summary>
        void ResetParentBlock(IEnumerable<TblBlock> newBlocks, Dictionary<Guid, Guid> parentBlockMapping)
        {
            // Nothing is rewritten when the block list or the map is null or empty.
            if (newBlocks != null && newBlocks.Any() && parentBlockMapping != null && parentBlockMapping.Any())
            {
                foreach (var block in newBlocks)
                {
                    if (parentBlockMapping.TryGetValue(block.ParentId, out var newParentId))
                    {
                        block.ParentId = newParentId;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a block from one notebook to another.
        /// </summary>
        /// <param name="sourceBlockId">The block to copy</param>
        /// <param name="destNotebook">The notebook to copy to</param>
        /// <param name="userId">The user who is copying the block</param>
        public void CopyBlock(Guid sourceBlockId, ValdetorNotebook destNotebook, Guid userId)
        {
            // The destination notebook is checked before any database work, so a null notebook
            // leaves the database untouched.
            if (destNotebook == null)
            {
                throw new ArgumentNullException(nameof(destNotebook));
            }

            //Need to get the last block in the notebook in order to add the new block as a child of it
            var lastBlockInList = GetLastBlockInList(destNotebook);
            // This can only happen when the notebook has no blocks and its StartBlock is null.
            if (lastBlockInList == null)
            {
                throw new InvalidOperationException("Cannot copy block - notebook has no start block");
            }

            //Copy the block
            var tblBlock = db.Blocks.CopyBlock(sourceBlockId, destNotebook.NotebookId, userId, lastBlockInList.BlockId);

            // A null copy result is reported with the local variable's name as the parameter name.
            if (tblBlock == null)
            {
                throw new ArgumentNullException(nameof(tblBlock));
            }

            //Convert the db block and add it to our cloned notebook
            var blockBlock = BlockIO.CreateValdetorBlockFromDatabaseBlock(tblBlock);
            // The loaded block is added to the in-memory notebook, which keeps it in step with the
            // row just created by the repository.
            destNotebook.AddBlock(blockBlock, false);

            //Mark the notebook as needing an execution to things are settled
            destNotebook.ExecuteNeeded();
        }

        /// <summary>
        /// Gives the block a new copy should hang from: the last block in the array, or the start
        /// block when the array is empty.
        /// </summary>
        private BaseBlock? GetLastBlockInList(ValdetorNotebook notebook)
        {
            //The list is empty, then the last block is the start block
            if (notebook.Blocks.Length == 0)
            {
                return notebook.StartBlock;
            }

            // Last() takes the final element of the array in its current order.
            return notebook.Blocks.Last();
        }
    }
}
