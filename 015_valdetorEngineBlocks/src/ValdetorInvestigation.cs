/*
 * Models an investigation as a pipeline. The log's case view feeds a start buffer block, the main
 * notebook chains its blocks after that start block, and further notebooks are kept in
 * NotebookList, ordered by a decimal NotebookOrder. Block edits made at investigation level are
 * forwarded to the main notebook. Notebooks are copied in by rebuilding each filter or calculator
 * block from its saved settings. Base knowledge is built from the description and from each listed
 * notebook, and is cached until something in that hierarchy is modified after the cache was
 * generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using valdetor.Types;
using valdetor.Engine.Blocks.Factory;

using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator;

using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.Blocks
{
    public class ValdetorInvestigation
    {
        /// <summary>
        /// Last result of GenerateBaseKnowledge. It is reused only while BaseKnowledgeGeneratedDate
        /// is not earlier than the newest modification date in the hierarchy.
        /// </summary>
        private BaseKnowledge _cachedBaseKnowledge;
        // Constructors
        // valdeTorInvestigation requires a name and an event log for construction

        public const string MainNotebookName = "~~MAIN~~";

        /// <summary>
        /// Also serves as StartBlock's BlockId. The constructor and the InvestigationId setter both
        /// copy it there, so the start block and the investigation share one id.
        /// </summary>
        private Guid _investigationId;

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime DateCreated { get; set; }

        public Guid? CreatedByUserId { get; set; }

        public string CreatedByUserDisplayName { get; set; }

        public DateTime? DateModified { get; set; }

        public Guid? ModifiedByUserId { get; set; }

        public Guid? InvestigationFolderId { get; set; }

        public string ModifiedByUserDisplayName { get; set; }

        public bool IsBaseKnowledge { get; set; }

        /// <summary>
        /// Returns the latest date between DateCreated and DateModified
        /// </summary>
        public DateTime LastModifiedDate
        {
            // A never-modified investigation reports DateCreated. A DateModified earlier than
            // DateCreated (for example, created 10:00 and modified 09:00) also yields DateCreated.
            get
            {
                if (!DateModified.HasValue)
                    return DateCreated;
                if (DateCreated > DateModified.Value)
                    return DateCreated;
                return DateModified.Value;
            }
        }

        /// <summary>
        /// Timestamp for when the BaseKnowledge was last generated
        /// </summary>
        public DateTime? BaseKnowledgeGeneratedDate { get; set; }

        public SuperLog Log { get; private set; }

        /// <summary>
        /// Unlike reading Log directly, this throws ArgumentNullException when no log is attached,
        /// for example after RemoveLog or after construction with a null log.
        /// </summary>
        public SuperLog GetEventLog()
        {
            ArgumentNullException.ThrowIfNull(Log, nameof(Log));

            return this.Log;
        }

        /// <summary>
        /// Holds only the extra notebooks. The main notebook lives in _mainNotebook and never
        /// appears here, so every loop over NotebookList below skips it.
        /// </summary>
        public List<ValdetorNotebook> NotebookList { get; private set; }

        public decimal InvestigationOrder { get; set; }

        public bool IsUsedForOperationCenter { get; set; }

        /// <summary>
        /// Null while no log is attached. GenerateBaseKnowledge then falls back to Name as the
        /// entity name.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (Log != null)
                    return Log.ProcessName;
                return null;
            }
        }

        /// <summary>
        /// Starts empty in the constructor and has no setter, so entries are only ever added to
        /// this same list instance.
        /// </summary>
        public List<ValdetorInvestigationLoadError> LoadErrors { get; }

        // Main notebook Start Block
        public BufferBlock StartBlock { get; private set; }

        /// <summary>
        /// End of the main notebook's block chain. Notebooks created by name take it as their
        /// input, and OutCaseView reads its case view.
        /// </summary>
        public BaseBlock OutputBlock
        {
            get
            {
                return this._mainNotebook.OutputBlock;
            }
        }

        /// <summary>
        /// A null log is accepted: the start block then gets no case view and DatasetId keeps its
        /// default empty Guid. The main notebook is created before NotebookList and LoadErrors.
        /// </summary>
        public ValdetorInvestigation(string name, SuperLog log)
        {
            this.Name = name;

            this._investigationId = Guid.NewGuid();

            this.Log = log;
            SuperCaseView initialCaseView = null;
            if (log != null)
            {
                initialCaseView = log.CaseView;
                this.DatasetId = log.DatasetId;
            }

            this.StartBlock = new BufferBlock() { OutputCaseView = initialCaseView, BlockId = this._investigationId };

            // The main notebook starts from StartBlock and is kept outside NotebookList.
            this._mainNotebook = new ValdetorNotebook(ValdetorInvestigation.MainNotebookName, this.StartBlock);
            this._mainNotebook.Investigation = this;
            this.NotebookList = new List<ValdetorNotebook>();

            this.LoadErrors = new List<ValdetorInvestigationLoadError>();
        }

        /// <summary>
        /// Replaces the log and feeds its case view into the start block. Unlike the constructor,
        /// it leaves DatasetId unchanged, and a null argument throws when CaseView is read.
        /// </summary>
        public void SetNewLog(valdetor.Engine.Model.Super.SuperLog log)
        {
            this.Log = log;
            this.StartBlock.OutputCaseView = log.CaseView;
        }

        /// <summary>
        /// Afterwards ProcessName returns null and GetEventLog throws, while DatasetId keeps its
        /// last value.
        /// </summary>
        public void RemoveLog()
        {
            this.Log = null;
            this.StartBlock.OutputCaseView = null;
        }

        // Return the currently set casevew from the end of the investigation pipeline
        public SuperCaseView OutCaseView
        {
            get
            {
                // Null when the main notebook has no output block; otherwise, whatever case view
                // that block currently holds.
                if (this.OutputBlock == null)
                    return null;
                else
                    return this.OutputBlock.OutputCaseView;
            }
        }

        public Guid InvestigationId
        {
            get
            {
                return _investigationId;
            }
            // Keeps StartBlock.BlockId equal to the investigation id.
            set
            {
                _investigationId = value;
                if (this.StartBlock == null)
                    throw new ArgumentNullException("StartBlock shouldn't be null");
                this.StartBlock.BlockId = _investigationId;
            }
        }

        public Guid DatasetId { get; set; }

        private ValdetorNotebook _mainNotebook;

        public ValdetorNotebook MainNotebook
        {
            get
            {
                return _mainNotebook;
            }
            set
            {
                // Rejects null and points the replacement back at this investigation. OutputBlock
                // and the block-editing methods then act on the new notebook.
                if (value == null)
                    throw new ArgumentNullException("Main notebook cannot be null");
                _mainNotebook = value;
                this._mainNotebook.Investigation = this;
            }
        }

        /// <summary>
        /// Builds the notebook on the main notebook's current output block and places it after all
        /// existing ones. The name is not checked against other names; use
        /// CreateNewUniqueNotebookName to get a free one.
        /// </summary>
        public ValdetorNotebook AddNotebook(String name)
        {
            var notebook = new ValdetorNotebook(name, OutputBlock);
            notebook.Investigation = this;
            notebook.NotebookOrder = GenerateNewNotebookOrderAtEnd();
            NotebookList.Add(notebook);
            return notebook;
        }

        /// <summary>
        /// Add notebook to the end of the investigation
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        public ValdetorNotebook AddNotebook(ValdetorNotebook notebook)
        {
            notebook.Investigation = this;
            // Duplicates are detected by NotebookId only. Any order the notebook already carried
            // is overwritten so that it lands last.
            if (NotebookList.Any((p) => p.NotebookId == notebook.NotebookId))
                throw new ArgumentException($"Notebook {notebook.NotebookId} is already in the investigation list");
            notebook.NotebookOrder = GenerateNewNotebookOrderAtEnd();
            NotebookList.Add(notebook);
            return notebook;
        }

        /// <summary>
        /// Insert the notebook in the right order into the notebook list
        /// </summary>
        /// <param name="notebook"></param>
        /// <returns></returns>
        public ValdetorNotebook InsertNotebook(ValdetorNotebook notebook)
        {
            // Keeps the caller's NotebookOrder unless it collides, then re-sorts so that list
            // position follows order. For example, orders 10000 and 20000 plus an inserted 15000
            // put the new notebook in the middle.
            notebook.Investigation = this;
            if (NotebookList.Any((p) => p.NotebookId == notebook.NotebookId))
                throw new ArgumentException($"Notebook {notebook.NotebookId} is already in the investigation list");
            notebook.NotebookOrder = MakeNotebookOrderUnique(notebook.NotebookOrder);
            NotebookList.Add(notebook);
            // The sorted result is materialized with ToArray before Clear, because the query reads
            // NotebookList and would otherwise see the emptied list.
            var newList = NotebookList.OrderBy((p) => p.NotebookOrder).ToArray();
            NotebookList.Clear();
            NotebookList.AddRange(newList);

            return notebook;
        }

        /// <summary>
        /// A colliding order moves halfway to the first higher order found in list order; for
        /// example, 10000 with a later 20000 gives 15000. If there is no higher order, or the
        /// midpoint is also taken, random steps are added until the value is free.
        /// </summary>
        private decimal MakeNotebookOrderUnique(decimal notebookOrder)
        {
            if (!NotebookList.Any((p) => p.NotebookOrder == notebookOrder))
                return notebookOrder;
            ValdetorNotebook nb = NotebookList.Where((p) => p.NotebookOrder > notebookOrder).FirstOrDefault();
            if (nb != null)
            {
                notebookOrder = (nb.NotebookOrder + notebookOrder) / 2;
            }

            if (!NotebookList.Any((p) => p.NotebookOrder == notebookOrder))
                return notebookOrder;

            // Each step adds 0 to 999, so the value never decreases and the loop repeats until no
            // notebook has that order.
            Random rnd = new Random((int)DateTime.Now.Ticks);
            notebookOrder = notebookOrder + (decimal)rnd.Next(1000);
            while (NotebookList.Any((p) => p.NotebookOrder == notebookOrder))
                notebookOrder = notebookOrder + (decimal)rnd.Next(1000);
            return notebookOrder;
        }

        /// <summary>
        /// These block methods only edit the main notebook; notebooks in NotebookList are not
        /// touched.
        /// </summary>
        public void AddBlock(BaseBlock block, bool execute)
        {
            ArgumentNullException.ThrowIfNull(this.MainNotebook, nameof(this.MainNotebook));
            this.MainNotebook.AddBlock(block, execute);
        }

        public void RemoveBlock(BaseBlock block, bool execute)
        {
            ArgumentNullException.ThrowIfNull(this.MainNotebook, nameof(this.MainNotebook));
            this.MainNotebook.RemoveBlock(block, execute);
        }

        public void InsertBlockBefore(BaseBlock newBlock, BaseBlock beforeBlock, bool execute)
        {
            ArgumentNullException.ThrowIfNull(this.MainNotebook, nameof(this.MainNotebook));
            this.MainNotebook.InsertBlockBefore(newBlock, beforeBlock, execute);
        }

        public void MoveBlockBefore(BaseBlock block, BaseBlock beforeBlock, bool execute)
        {
            ArgumentNullException.ThrowIfNull(this.MainNotebook, nameof(this.MainNotebook));
            this.MainNotebook.MoveBlockBefore(block, beforeBlock, execute);
        }

        public void MoveBlockToEnd(BaseBlock block, bool execute)
        {
            ArgumentNullException.ThrowIfNull(this.MainNotebook, nameof(this.MainNotebook));
            this.MainNotebook.MoveBlockToEnd(block, execute);
        }

        /// <summary>
        /// Runs the notebooks in list order. InsertNotebook keeps that order sorted by
        /// NotebookOrder, and the main notebook is not included.
        /// </summary>
        private void ExecuteNotebookList()
        {
            // Execute all notebooks sequencially

            foreach (var notebook in NotebookList)
                notebook.ExecuteAll();
        }

        /// <summary>
        /// Clears execution in the same list order, again excluding the main notebook.
        /// </summary>
        private void ClearExecuteNotebookList()
        {
            // Clear the execution of all notebooks

            foreach (var notebook in NotebookList)
                notebook.ClearExecuteAll();
        }

        /// <summary>
        /// The copy gets a fresh unique name based on "Analysis 1", is placed last and starts from
        /// the main notebook's output block; the source's name, order and dates are not carried
        /// over. Blocks are rebuilt in order and added without executing. An unsupported block
        /// throws ValdetorEngineException, and the partly filled notebook stays in NotebookList.
        /// </summary>
        public ValdetorNotebook CopyNotebookHere(ValdetorNotebook sourceNotebook, Guid? createdByUserId, string createdByUserDisplayName)
        {
            var name = CreateNewUniqueNotebookName();
            var newNotebook = AddNotebook(name);

            newNotebook.Description = sourceNotebook.Description;
            newNotebook.CreatedByUserId = createdByUserId;
            newNotebook.CreatedByUserDisplayName = createdByUserDisplayName;
            newNotebook.NotebookType = sourceNotebook.NotebookType;
            newNotebook.DatabaseConnectionString = sourceNotebook.DatabaseConnectionString;

            foreach (var block in sourceNotebook.Blocks)
            {
                var newBlock = CopyBlock(block, createdByUserId, createdByUserDisplayName);
                if (newBlock == null)
                    throw new ValdetorEngineException(message: $"Error copying block: {block.Title} ({block.GetOperatorTypeName()}, {block.BlockId})");

                newNotebook.AddBlock(newBlock, false);
            }

            return newNotebook;
        }

        /// <summary>
        /// Handles only FilterBlock and CalculatorBlock; any other block type returns null. The
        /// operator is obtained from BlockFactory by type name and loaded with the source
        /// operator's settings saved as text. The new block gets a new BlockId, the given creator
        /// and the current UTC time, and copies the remaining listed properties.
        /// </summary>
        private BaseBlock CopyBlock(BaseBlock sourceBlock, Guid? createdByUserId, string createdByUserDisplayName)
        {
            if (sourceBlock is FilterBlock sourceFilterBlock)
            {
                // An operator name the factory cannot resolve throws ArgumentException instead of
                // returning null, so CopyNotebookHere's null check only catches unsupported block
                // types.
                var newFilter = BlockFactory.GenerateFilter(sourceFilterBlock.GetOperatorTypeName());
                if (newFilter == null)
                    throw new ArgumentException($"Filter operator " + sourceFilterBlock.GetOperatorTypeName() + " not found");
                var settings = sourceFilterBlock.SaveOperatorSettingsToString();
                newFilter.LoadSettingsFromText(settings);

                var newblock = new FilterBlock()
                {
                    BlockId = Guid.NewGuid(),
                    AutoTitle = sourceBlock.AutoTitle,
                    CreatedByUserId = createdByUserId,
                    CreatedByUserDisplayName = createdByUserDisplayName,
                    DateCreated = System.DateTime.UtcNow,
                    Description = sourceBlock.Description,
                    Disabled = sourceBlock.Disabled,
                    DisabledByUserId = sourceBlock.DisabledByUserId,
                    DisabledReason = sourceBlock.DisabledReason,
                    DisplaySettings = sourceBlock.DisplaySettings,
                    EmailFrequency = sourceBlock.EmailFrequency,
                    EmailSettings = sourceBlock.EmailSettings,
                    ImportanceScore = sourceBlock.ImportanceScore,
                    TemplateId = sourceBlock.TemplateId,
                    Title = sourceBlock.Title,
                    Filter = newFilter,
                    ImportanceScoreDefault = sourceBlock.ImportanceScoreDefault
                };

                return newblock;
            }

            if (sourceBlock is CalculatorBlock sourceCalculatorBlock)
            {
                // Same rebuild as for filters, using the calculator factory and the Calculator
                // property.
                var newFilter = BlockFactory.GenerateCalculator(sourceCalculatorBlock.GetOperatorTypeName());
                if (newFilter == null)
                    throw new ArgumentException($"Calculator operator " + sourceCalculatorBlock.GetOperatorTypeName() + " not found");
                var settings = sourceCalculatorBlock.SaveOperatorSettingsToString();
                newFilter.LoadSettingsFromText(settings);

                var newblock = new CalculatorBlock()
                {
                    BlockId = Guid.NewGuid(),
                    AutoTitle = sourceBlock.AutoTitle,
                    CreatedByUserId = createdByUserId,
                    CreatedByUserDisplayName = createdByUserDisplayName,
                    DateCreated = System.DateTime.UtcNow,
                    Description = sourceBlock.Description,
                    Disabled = sourceBlock.Disabled,
                    DisabledByUserId = sourceBlock.DisabledByUserId,
                    DisabledReason = sourceBlock.DisabledReason,
                    DisplaySettings = sourceBlock.DisplaySettings,
                    EmailFrequency = sourceBlock.EmailFrequency,
                    EmailSettings = sourceBlock.EmailSettings,
                    ImportanceScore = sourceBlock.ImportanceScore,
                    TemplateId = sourceBlock.TemplateId,
                    Title = sourceBlock.Title,
                    Calculator = newFilter,
                    ImportanceScoreDefault = sourceBlock.ImportanceScoreDefault
                };

                return newblock;
            }

            return null;
        }

        public String CreateNewUniqueNotebookName()
        {
            return CreateNewUniqueNotebookName("Analysis 1");
        }

        /// <summary>
        /// Returns the name unchanged when no listed notebook uses it; otherwise it splits off a
        /// trailing number and counts up from it. For example, with "Analysis 1" and "Analysis 2"
        /// taken, "Analysis 1" becomes ("Analysis", 1), "Analysis 2" is tried, and "Analysis 3" is
        /// returned. "Report" yields "Report 1" first.
        /// </summary>
        public String CreateNewUniqueNotebookName(String name)
        {
            var nameList = this.NotebookList.Select((p) => p.Name);
            if (!nameList.Contains(name))
                return name;

            var nameNumber = RemoveNumberFromEnd(name);

            // The prefix increment raises the parsed number before the first attempt, so the
            // original number is never reused.
            var newName = $"{nameNumber.Item1} {++nameNumber.Item2}";

            while (nameList.Contains(newName))
            {
                nameNumber.Item2++;
                newName = $"{nameNumber.Item1} {nameNumber.Item2}";
            }

            return newName;
        }

        /// <summary>
        /// Splits at the last space, and the tail may be wrapped in parentheses: "Copy (3)" gives
        /// ("Copy", 3). No space, a space at index 0, or a tail that does not parse as an int
        /// returns the whole name with 0, for example "My Analysis" gives ("My Analysis", 0).
        /// </summary>
        public static (String, int) RemoveNumberFromEnd(String name)
        {
            var pos = name.LastIndexOf(" ");
            if (pos > 0)
            {
                var baseName = name.Substring(0, pos);
                var numberString = name.Substring(pos, name.Length - pos).Replace("(", "").Replace(")", "").Trim();
                if (int.TryParse(numberString, out var number))
                    return (baseName, number);
            }
            return (name, 0);
        }

        /// <summary>
        /// Starts at 10000 and steps 10000 above the current maximum; for example, orders 10000 and
        /// 15000 give 25000. These gaps leave room for the midpoints that MakeNotebookOrderUnique
        /// picks.
        /// </summary>
        public decimal GenerateNewNotebookOrderAtEnd()
        {
            if (NotebookList.Count == 0)
                return 10000;

            var order = NotebookList.Max((p) => p.NotebookOrder);

            return order + 10000;
        }

        public DateTime GetLatestModificationDateInHierarchy()
        {
            // Covers this investigation's own LastModifiedDate and each notebook in NotebookList.
            // The list always has at least one entry, so Max cannot fail on an empty sequence.
            var allDates = new List<DateTime>();
            allDates.Add(LastModifiedDate);
            foreach (var notebook in NotebookList)
                allDates.Add(notebook.GetLatestModificationDateInHierarchy());

            return allDates.Max();
        }

        public BaseKnowledge GenerateBaseKnowledge()
        {
            // With no notebooks, the result is built fresh, left uncached and has no sections,
            // even when a description is set.
            if (this.NotebookList.Count == 0)
            {
                return new BaseKnowledge()
                {
                    EntityType = "Investigation",
                    EntityName = this.ProcessName ?? this.Name,
                    MessageSections = new List<KnowledgeSegment>(),
                };
            }

            // The cache is used only when a generation date exists and is at or after every
            // modification date in the hierarchy; otherwise the knowledge is rebuilt.
            if (_cachedBaseKnowledge != null)
            {
                if (BaseKnowledgeGeneratedDate.HasValue)
                {
                    var latestChange = GetLatestModificationDateInHierarchy();
                    if (BaseKnowledgeGeneratedDate.Value >= latestChange)
                        return _cachedBaseKnowledge;
                }
            }

            var messageSections = new List<KnowledgeSegment>();

            if (!string.IsNullOrWhiteSpace(this.Description))
            {
                messageSections.Add(new KnowledgeSegment("Investigation: " + (this.ProcessName ?? this.Name), "Description: " + this.Description));
            }

            foreach (var notebook in this.NotebookList)
            {
                // A notebook that throws is logged and skipped, so the result can lack its
                // sections and is still cached and time-stamped.
                try
                {
                    var notebookKnowledge = notebook.GenerateBaseKnowledge();
                    messageSections.AddRange(notebookKnowledge.MessageSections);
                }
                catch (Exception ex)
                {
                    valdetor.SuperLogging.Log.Error(ex, "Error generating base knowledge for notebook: " + notebook.Name);
                }
            }

            _cachedBaseKnowledge = new BaseKnowledge()
            {
                EntityType = "Investigation",
                EntityName = this.ProcessName ?? this.Name, // Ensure EntityName is set from ProcessName or Name
                MessageSections = messageSections,
            };
            // The next call compares this stamp against GetLatestModificationDateInHierarchy to
            // decide whether the cache is still current.
            BaseKnowledgeGeneratedDate = DateTime.UtcNow;
            return _cachedBaseKnowledge;
        }
    }
}
