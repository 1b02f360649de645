using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.SuperLogging;
using System.Data;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Master class representing a Valdetor notebook
    /// Calling Execute on this will execute all the child blocks
    /// It only generates a BaseCaseView is the notebook is executed
    /// </summary>
    public class ValdetorNotebook : IQueryNotebook
    {
        /// <summary>
        /// Human readable string of the notebook name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// In-memory copy of the last generated knowledge. It is only reused while
        /// BaseKnowledgeGeneratedDate is at or after the latest modification in the hierarchy.
        /// </summary>
        internal BaseKnowledge _cachedBaseKnowledge = null;

        /// <summary>
        /// The fixed input of the chain. With no blocks in the list, new blocks get this as their
        /// parent.
        /// </summary>
        private readonly BaseBlock _startBlock;
        /// <summary>
        /// The last link in the chain. Its ParentBlock always tracks the tail of _blockList, and
        /// its BlockId mirrors NotebookId.
        /// </summary>
        private readonly BufferBlock _outputBlock;
        /// <summary>
        /// An ordered chain where each block's ParentBlock is normally the block before it.
        /// Membership is checked by BlockId, not by reference.
        /// </summary>
        private readonly List<BaseBlock> _blockList;
        /// <summary>
        /// Dashboard blocks hang off a block in the chain through ParentBlock. They run after that
        /// parent block, but they are not part of the chain.
        /// </summary>
        private readonly List<DashboardBlock> _dashboardBlockList;
        private Guid _notebookId;

        public string Description { get; set; }

        /// <summary>
        /// Date the block was created
        /// </summary>
        public DateTime DateCreated { get; set; }

        public Guid? CreatedByUserId { get; set; } = null;
        public string CreatedByUserDisplayName { get; set; } = null;


        public int? NotebookType { get; set; } = null;

        public string ThumbnailUrl { get; set; } = null;

        public decimal NotebookOrder { get; set; } = default(decimal);

        public DateTime? DateModified { get; set; } = null;

        public Guid? ModifiedByUserId { get; set; } = null;
        public string ModifiedByUserDisplayName { get; set; } = null;

        /// <summary>
        /// A DateModified earlier than DateCreated is ignored. For example, created at 10:00 and
        /// modified at 09:00 gives 10:00.
        /// </summary>
        public DateTime LastModifiedDate
        {
            get
            {
                if (!DateModified.HasValue)
                {
                    return DateCreated;
                }
                if (DateCreated > DateModified.Value)
                {
                    return DateCreated;
                }
                return DateModified.Value;
            }
        }


        /// <summary>
        /// Get the latest modification date across this notebook and all child entities
        /// Includes: Notebook, Blocks, DashboardBlocks, Investigation, and Log
        /// </summary>
        /// <returns>The most recent modification date</returns>
        public DateTime GetLatestModificationDateInHierarchy()
        {
            // The list is never empty because LastModifiedDate is always added first, so Max
            // cannot throw.
            var dates = new List<DateTime>();

            // Add notebook's own modification date
            dates.Add(LastModifiedDate);

            // Add all block modification dates
            foreach (var block in _blockList)
            {
                dates.Add(block.LastModifiedDate);
            }

            // Add all dashboard block modification dates
            foreach (var dashboardBlock in _dashboardBlockList)
            {
                dates.Add(dashboardBlock.LastModifiedDate);
            }

            // Add investigation modification date if available
            if (Investigation != null)
            {
                dates.Add(Investigation.LastModifiedDate);
                // Log's date is nullable; a null date is skipped rather than compared.
                if (Investigation.Log?.LastModifiedDate != null)
                {
                    dates.Add(Investigation.Log.LastModifiedDate.Value);
                }
            }

            return dates.Max();
        }

        /// <summary>
        /// Timestamp of when the cached BaseKnowledge was generated
        /// Null means no cache exists
        /// </summary>
        public DateTime? BaseKnowledgeGeneratedDate { get; set; } = null;

        /// <summary>
        /// Serialized BaseKnowledge as JSON string for caching
        /// This is persisted to the database and survives application restarts
        /// </summary>
        public string BaseKnowledgeJson { get; set; } = null;

        public DateTime DateLastViewed { get; set; }

        public float LastExecutionTimeInMiliseconds { get; set; }

        public string DatabaseConnectionString { get; set; }

        public bool IsExecuted
        {
            get
            {
                // This is recomputed on every read and walks every block and dashboard block.
                return CheckIfAllBlocksExecuted();
            }
        }

        public bool IsUsedForOperationCenter
        {
            get
            {
                return (Investigation != null && Investigation.IsUsedForOperationCenter);
            }
        }

        public string ProcessName
        {
            get
            {
                if (Investigation != null)
                {
                    return Investigation.ProcessName;
                }
                return null;
            }
        }
        
        public Guid NotebookId
        {
            get
            {
                return _notebookId;
            }
            set
            {
                _notebookId = value;
                // The null check covers the constructor, which sets NotebookId before _outputBlock
                // exists. Later sets keep the output block's id in step.
                if (_outputBlock != null)
                {
                    _outputBlock.BlockId = _notebookId;
                }
            }
        }
        /// <summary>
        /// This compares against a fixed name, so renaming the notebook changes this flag.
        /// </summary>
        public bool IsMainInvestigationNotebook { get { return Name == "~~MAIN~~"; } }
        // constructor
        /// <summary>
        /// original method to recreate a notebook
        /// </summary>
        /// <returns></returns>
        public ValdetorNotebook(string name, BaseBlock inputBlock) : this(name, Guid.NewGuid(), inputBlock) { }
        /// <summary>
        /// Preferred contstuctor
        /// </summary>
        /// <returns></returns>
        public ValdetorNotebook(string name, Guid notebookId, BaseBlock inputBlock)
        {
            // This must come before _outputBlock is created. That block reads NotebookId as its
            // BlockId.
            NotebookId = notebookId;
            Name = name;
            _startBlock = inputBlock;
            _outputBlock = new BufferBlock()
            {
                ParentBlock = _startBlock,
                BlockId = NotebookId,
            };
            // The output block runs at once against the start block, so a notebook with no blocks
            // still has output.
            _outputBlock.Execute(Guid.NewGuid());
            _blockList = new List<BaseBlock>();
            _dashboardBlockList = new List<DashboardBlock>();
        }

        /// <summary>
        /// Returns an array of block calculator blocks
        /// </summary>
        public BaseBlock[] Blocks
        {
            get
            {
                // This returns a copy, so changing the array does not change the notebook.
                return _blockList.ToArray();
            }
        }
        public DashboardBlock[] DashboardBlocks
        {
            get
            {
                return _dashboardBlockList.ToArray();
            }
        }

        /// <summary>
        /// Returns the number of calculator blocks
        /// </summary>
        public int BlockCount
        {
            get
            {
                return _blockList.Count;
            }
        }
        public int DashboardBlockCount
        {
            get
            {
                return _dashboardBlockList.Count;
            }
        }
        /// <summary>
        /// Output block of the notebook, parented to the last block in the list
        /// </summary>
        public BufferBlock OutputBlock
        {
            get
            {
                return _outputBlock;
            }
        }

        public BaseBlock StartBlock
        {
            get
            {
                return _startBlock;
            }
        }

        // links to investigation if this notebook belongs to one
        /// <summary>
        /// Reference tho whatever investigation this notebook belongs to
        /// </summary>
        public ValdetorInvestigation Investigation { get; internal set; }

        // if this is a dashboard notebook, then this is populated
        /// <summary>
        /// Stores the dashboard object if this notebook is a Dashboard notebook.  Null if not
        /// </summary>
        public ValdetorDashboard NotebookDashboard { get; set; }

        public Guid? CopiedFromId { get; set; }

        public string CreatedFromTemplateName { get; set; }

        private BaseBlock GetLastBlockInList()
        {
            if (_blockList.Count == 0)
            {
                // With no blocks, the start block is the tail that a newly added block gets as its
                // parent.
                return StartBlock;
            }
            return _blockList.Last();
        }

        /// <summary>
        /// Verify a block is in the block list of the notebook
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        public bool IsBlockInList(BaseBlock block)
        {
            // Dashboard blocks are matched by reference (Contains), while chain blocks are matched
            // by BlockId.
            if (block is DashboardBlock)
            {
                var dashboardBlock = block as DashboardBlock;
                if (dashboardBlock != null)
                {
                    return _dashboardBlockList.Contains(dashboardBlock);
                }
            }

            foreach (var listBlock in _blockList)
            {
                if (listBlock.BlockId == block.BlockId)
                {
                    return true;
                }
            }
            return false;
        }


        private int GetBlockIndexBasedOnId(BaseBlock block)
        {
            for (int i = 0; i < _blockList.Count; i++)
            {
                if (_blockList[i].BlockId == block.BlockId)
                {
                    return i;
                }
            }
            // This throws rather than returning -1. Callers such as MoveBlockBefore use it only to
            // check that a block is present.
            throw new ArgumentException($"Block with title: {block.Title} and ID: {block.BlockId} isn't in the notebook with name: {this.Name}");
        }

        private BaseBlock FindBlockBasedOnId(Guid blockId)
        {
            foreach (var listBlock in _blockList)
            {
                if (listBlock.BlockId == blockId)
                {
                    return listBlock;
                }
            }
            return null;
        }

        private void VerifyBlockIsNotInList(BaseBlock block)
        {
            if (IsBlockInList(block))
            {
                throw new ArgumentException($"Block with title: {block.Title} and ID: {block.BlockId} is already in the notebook with name: {Name}");
            }
        }


        /// <summary>
        /// Adds a block to the notebook
        /// </summary>
        /// <param name="newBlock"></param>
        /// <param name="execute"></param>
        public void AddBlock(BaseBlock newBlock, bool execute)
        {
            // if the block already has a parent, the block must already be in the list and an error thrown
            // if the block doesn't have a parent, the last element in the block list is the parent
            // use block id to check instead of false duplicates with the == operator overload
            lock (_blockList)
            {
                // A dashboard block is sent to its own list. It keeps its own parent and never
                // becomes the chain tail.
                if (newBlock is DashboardBlock)
                {
                    var dashboardBlock = newBlock as DashboardBlock;
                    ArgumentNullException.ThrowIfNull(dashboardBlock, "block");
                    AddDashboardBlock(dashboardBlock, execute);
                    return;
                }
                VerifyBlockIsNotInList(newBlock);
                // A parent that was already set is kept. Only an unparented block is attached to
                // the current tail.
                if (newBlock.ParentBlock == null)
                {
                    newBlock.ParentBlock = GetLastBlockInList();
                }
                newBlock.Notebook = this;
                // Adding to the list, then re-pointing the output block, keeps the tail and the
                // output parent in step while the lock is held.
                _blockList.Add(newBlock);
                // make sure the output block is now created off the latest block in the list with proper parenting
                _outputBlock.ParentBlock = newBlock;
            }

            if (execute)
            {
                try
                {
                    // Execution runs outside the lock. A failure marks the new block as failed and
                    // is logged instead of thrown.
                    ExecuteFromBlock(newBlock);
                }
                catch (Exception ex)
                {
                    newBlock.HasError = true;
                    newBlock.ErrorMessage = $"Error trying to Execute block with Id: {newBlock.BlockId}";
                    Log.Error(ex, $"Error trying to Execute block with Id: {newBlock.BlockId}");
                }
            }
            else
            {
                // Without execution, the new block and everything after it are marked as not
                // executed, so ExecuteNeeded will run them later.
                ClearExecutionFromBlock(newBlock);
            }
        }

        private void AddDashboardBlock(DashboardBlock dashboardBlock, bool execute)
        {
            if (!_dashboardBlockList.Contains(dashboardBlock))
            {
                // Dashboard blocks must be given a parent; unlike chain blocks, none is chosen for
                // them.
                if (dashboardBlock.ParentBlock == null)
                {
                    throw new ArgumentException($"Dashboard Block with title: {dashboardBlock.Title} and ID: {dashboardBlock.BlockId} does not have a valid parent.");
                }

                _dashboardBlockList.Add(dashboardBlock);
                dashboardBlock.Notebook = this;
                if (execute)
                {
                    try
                    {
                        dashboardBlock.Execute(Guid.NewGuid());
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error trying to Execute dashboard block with Id: {dashboardBlock.BlockId}");
                    }
                }
                else
                {
                    dashboardBlock.ClearExecute();
                }
            }
            else
            {
                // A duplicate dashboard block is a hard error, not ignored.
                throw new ArgumentException($"Dashboard Block with title: {dashboardBlock.Title} and ID: {dashboardBlock.BlockId} is already in the notebook with name: {Name}");
            }
        }

        private DashboardBlock RemoveDashboardBlock(DashboardBlock dashboardBlock)
        {
            if (_dashboardBlockList.Contains(dashboardBlock))
            {
                _dashboardBlockList.Remove(dashboardBlock);
                return dashboardBlock;
            }
            else
            {
                // Removing a dashboard block that is not in the list throws.
                throw new ArgumentException($"DashboardBlock with title: {dashboardBlock.Title} and ID: {dashboardBlock.BlockId} doesn't exist in the notebook with name: {Name}");
            }
        }

        /// <summary>
        /// Removes a block from the notebook and sets execution properly
        /// </summary>
        /// <returns>The notebook.</returns>
        /// <param name="block">Block.</param>
        /// <param name="execute">If set to <c>true</c> execute.</param>
        public BaseBlock RemoveBlock(BaseBlock block, bool execute)
        {
            BaseBlock removeBlock;
            lock (_blockList)
            {
                if (block is DashboardBlock)
                {
                    var dashboardBlock = block as DashboardBlock;
                    ArgumentNullException.ThrowIfNull(dashboardBlock, "dashboardBlock");
                    RemoveDashboardBlock(dashboardBlock);
                    block.Notebook = null;
                    return block;
                }

                var index = GetBlockIndexBasedOnId(block);
                var nextIndex = index + 1;
                BaseBlock nextBlock;
                // if this is the last block, the next block is the output block
                if (nextIndex < _blockList.Count)
                {
                    nextBlock = _blockList[nextIndex];
                }
                else
                {
                    nextBlock = _outputBlock;
                }
                nextBlock.ParentBlock = _blockList[index].ParentBlock;


                removeBlock = _blockList[index];
                // The removed block is detached so it can be added again later. AddBlock only
                // re-parents a block whose parent is null.
                removeBlock.ParentBlock = null;
                _blockList.RemoveAt(index);

                // Dashboard blocks fed by a removed calculator block are dropped along with it.
                // For other block types they are kept.
                if (removeBlock is CalculatorBlock && _dashboardBlockList.Where(x => x.ParentBlock != null && x.ParentBlock.BlockId == removeBlock.BlockId).Any())
                {
                    _dashboardBlockList.RemoveAll(x => x.ParentBlock != null && x.ParentBlock.BlockId == removeBlock.BlockId);
                }


                // if we need to alter the case view, we will execute the output block which will
                // cascade over the whole thing and correct any execution errors that result from the missing block
                if (removeBlock.AlterCaseView)
                {
                    if (execute)
                    {
                        ExecuteFromBlock(nextBlock);
                    }
                    else
                    {
                        ClearExecutionFromBlock(nextBlock);
                    }
                }
                removeBlock.Notebook = null;
            }
            return removeBlock;
        }

        /// <summary>
        /// Inserts a block into the notebook
        /// </summary>
        /// <param name="newBlock"></param>
        /// <param name="beforeBlock"></param>
        /// <param name="execute"></param>
        public void InsertBlockBefore(BaseBlock newBlock, BaseBlock beforeBlock, bool execute)
        {
            // This does not take the lock that AddBlock and RemoveBlock use.
            VerifyBlockIsNotInList(newBlock);
            var beforeBlockIndex = GetBlockIndexBasedOnId(beforeBlock);

            // The new block takes the old parent of beforeBlock and then becomes beforeBlock's
            // parent, splicing it into the chain.
            newBlock.ParentBlock = _blockList[beforeBlockIndex].ParentBlock;
            _blockList[beforeBlockIndex].ParentBlock = newBlock;
            newBlock.Notebook = this;
            _blockList.Insert(beforeBlockIndex, newBlock);
            // A block that changes the case view forces everything after it to re-run or be
            // cleared. Otherwise only the block itself does.
            if (newBlock.AlterCaseView)
            {
                if (execute)
                {
                    ExecuteFromBlock(newBlock);
                }
                else
                {
                    ClearExecutionFromBlock(newBlock);
                }
            }
            else
            {
                if (execute)
                {
                    newBlock.Execute(Guid.NewGuid());
                }
                else
                {
                    newBlock.ClearExecute();
                }
            }
        }

        /// <summary>
        /// Moves a block in the notebook but placing it in a new inserted place, but preserving its parent
        /// </summary>
        /// <param name="block"></param>
        /// <param name="beforeBlock"></param>
        /// <param name="execute"></param>
        public void MoveBlockBefore(BaseBlock block, BaseBlock beforeBlock, bool execute)
        {
            // verify in list
            GetBlockIndexBasedOnId(block);
            // Both calls are made only for their exception: they check that both blocks are in the
            // list before anything changes.
            GetBlockIndexBasedOnId(beforeBlock);
            if (block.BlockId == beforeBlock.BlockId)
            {
                throw new ArgumentException("The two blcks to move cannot have the same BlockId");
            }
            // RemoveBlock clears the block's parent, so InsertBlockBefore sets it again from
            // beforeBlock's old parent.
            RemoveBlock(block, execute);
            InsertBlockBefore(block, beforeBlock, execute);
        }

        /// <summary>
        /// Moves a block to the end of the notebook, but preserving its parent
        /// </summary>
        /// <param name="block"></param>
        public void MoveBlockToEnd(BaseBlock block, bool execute)
        {
            // RemoveBlock sets the parent to null, so AddBlock attaches the block to the new tail.
            RemoveBlock(block, execute);
            AddBlock(block, execute);
        }

        /// <summary>
        /// Every id must belong to a block in the chain or this throws before the list changes.
        /// Blocks left out of blockIDs are dropped from the chain. A repeated id makes AddBlock
        /// throw partway through the rebuild.
        /// </summary>
        public void ReorderBlocks(Guid[] blockIDs, bool execute)
        {
            var blocks = new List<BaseBlock>();
            foreach(var id in blockIDs)
            {
                var block = FindBlockBasedOnId(id);
                ArgumentNullException.ThrowIfNull(block, "block");
                blocks.Add(block);
            }
            // Clearing the list and clearing each parent lets AddBlock rebuild the chain in the
            // given order. With execute set, each block is run once for every add, so the later
            // blocks run more than once.
            _blockList.Clear();
            foreach(var block in blocks)
            {
                block.ParentBlock = null;
                AddBlock(block, execute);
            }
}


        /// <summary>
        /// Executes all blocks in the Notebook
        /// Used for generating data to display
        /// </summary>
        public void ExecuteAll()
        {
            // One execution id is shared by every block in this run, so their log entries can be
            // grouped together.
            var executionId = Guid.NewGuid();
            var log = ActionLog.StartLogAction("Execute", "ExecuteAll", "Engine", "Notebook", NotebookId, Name,
                null, null, executionId, NotebookInputCaseCount(), NotebookInputEventCount());
            try
            {
                // start the execution with stopwatch here
                var stopwatch = Stopwatch.StartNew();
                foreach (var block in _blockList)
                {
                    // Each block's dashboards run right after it, while its output is current.
                    ExecuteBlockSafely(block, executionId);
                    ExecuteDashboardBlockFromParentBlockSafely(block, _dashboardBlockList, executionId);
                }
                // The output block runs last so it picks up the tail's final case view. An
                // exception escaping here is logged and thrown again.
                _outputBlock.Execute(executionId);
                LastExecutionTimeInMiliseconds = stopwatch.ElapsedMilliseconds;
                log.OutcomeSuccess();
            }
            catch (Exception exc)
            {
                log.OutcomeError(exc);
                throw;
            }
        }

        /// <summary>
        /// Checks if all the blocks have executed
        /// </summary>
        /// <returns></returns>
        private bool CheckIfAllBlocksExecuted()
        {
            // A notebook with no blocks still reports as executed once the output block has run.
            if (OutputBlock.OutputCaseView == null)
            {
                return false;
            }

            if (_blockList.Any(x => x.HasExecuted == false))
            {
                return false;
            }

            if (_dashboardBlockList.Any(x => x.HasExecuted == false))
            {
                return false;
            }

            if (!_outputBlock.HasExecuted)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This returns 0 when there is no start block, so logging does not fail on a null input.
        /// </summary>
        private int NotebookInputEventCount()
        {
            if (_startBlock == null)
            {
                return 0;
            } 
            
            return BaseBlock.EventCount(_startBlock.OutputCaseView);
        }

        private int NotebookInputCaseCount()
        {
            if (_startBlock == null)
            {
                return 0;
            }

            return BaseBlock.CaseCount(_startBlock.OutputCaseView);
        }
        /// <summary>
        /// Clears the executed flag on all blocks
        /// </summary>
        public void ClearExecuteAll()
        {
            foreach (var block in _blockList)
            {
                block.ClearExecute();
            }
            foreach (var block in _dashboardBlockList)
            {
                block.ClearExecute();
            }
            _outputBlock.ClearExecute();
        }

        /// <summary>
        /// Only Executes the block that need execution, skipping ones that are already marked as executed
        /// </summary>
        public void ExecuteNeeded()
        {
            var executionId = Guid.NewGuid();
            var log = ActionLog.StartLogAction("Execute", "ExecuteNeeded", "Engine", "Notebook", NotebookId,
                Name, null, null, executionId, 0, 0);
            try
            {
                // Once one block has not executed, every block after it runs too, because its
                // input may have changed.
                bool execute = false;
                foreach (var block in _blockList)
                {
                    if (!block.HasExecuted)
                    {
                        execute = true;
                    }
                    if (execute)
                    {
                        try
                        {
                            // Case and event counts on the log are refreshed for each block run,
                            // so the log ends up holding the last block's input counts.
                            if (block.ParentBlock != null)
                            {
                                log.CaseCount = BaseBlock.CaseCount(block.ParentBlock.OutputCaseView);
                                log.EventCount = BaseBlock.EventCount(block.ParentBlock.OutputCaseView);
                            }

                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "ValdetorNotebook.ExecuteNeeded - This shouldn't happen, but logging is better than crashing");
                        }
                        ExecuteBlockSafely(block, executionId);
                        ExecuteDashboardBlockFromParentBlockSafely(block, _dashboardBlockList, executionId);
                    }
                }

                _outputBlock.Execute(executionId);
                log.OutcomeSuccess();
            }
            catch (Exception exc)
            {
                log.OutcomeError(exc);
                throw;
            }
        }

        /// <summary>
        /// Executes a block taking exceptions into account
        /// </summary>
        private static void ExecuteBlockSafely(BaseBlock block, Guid executionId)
        {
            try
            {
                block.Execute(executionId);
            }
            catch (Exception exc)
            {
                // block failed, just store the error, and return the parent data as the output
                block.HasError = true;
                block.ErrorMessage = "Execute Error";
                block.OutputCaseView = block.ParentBlock?.OutputCaseView;

                // log the error so we know a block is failing.  No need to crash here
                Log.Error(exc, $"Error in block execute: {block.BlockId}");
            }
        }

        private static void ExecuteDashboardBlockFromParentBlockSafely(BaseBlock block, List<DashboardBlock> _dashboardBlockList, Guid executionId)
        {
            // Where never returns null, so the null check below is always true. An empty match
            // just runs nothing.
            var dashboardBlocks = _dashboardBlockList.Where(p => p.ParentBlock != null && p.ParentBlock.BlockId == block.BlockId);
            if (dashboardBlocks != null)
            {
                foreach (var dashboardBlock in dashboardBlocks)
                {
                    try
                    {
                        dashboardBlock.Execute(executionId);

                    }
                    catch (Exception exc)
                    {
                        // log the error so we know a block is failing.  No need to crash here
                        dashboardBlock.HasError = true;
                        dashboardBlock.ErrorMessage = "Execute Error";
                        Log.Error(exc, $"Error in block execute: {dashboardBlock.BlockId}");
                    }
                }
            }
        }


        /// <summary>
        /// Execute the notebook from a specific point
        /// </summary>
        /// <param name="firstBlock"></param>
        public void ExecuteFromBlock(BaseBlock firstBlock)
        {
            var executionId = Guid.NewGuid();
            // A null firstBlock is logged before the null check below throws.
            var log = ActionLog.StartLogAction("Execute", "ExecuteFromBlock", "Engine", "Notebook", NotebookId, Name,
                null, null, executionId, BaseBlock.CaseCount(firstBlock?.OutputCaseView), BaseBlock.EventCount(firstBlock?.OutputCaseView));
            try
            {
                bool execute = false;
                // A dashboard block runs on its own, then the output block runs. The chain is not
                // walked.
                if (firstBlock is DashboardBlock)
                {
                    ExecuteBlockSafely(firstBlock, executionId);
                }
                else
                {
                    ArgumentNullException.ThrowIfNull(firstBlock, "firstBlock");
                    foreach (var block in _blockList)
                    {
                        // Blocks before firstBlock are skipped. If firstBlock is not in the chain,
                        // no chain block runs and only the output block executes.
                        if (block.BlockId == firstBlock.BlockId)
                        {
                            execute = true;
                        }
                        if (execute)
                        {
                            ExecuteBlockSafely(block, executionId);
                            ExecuteDashboardBlockFromParentBlockSafely(block, _dashboardBlockList, executionId);
                        }
                    }
                }

                _outputBlock.Execute(executionId);
                log.OutcomeSuccess();
            }
            catch (Exception exc)
            {
                log.OutcomeError(exc);
                throw;
            }
        }

        /// <summary>
        /// Clears executed flag for all blocks starting from this one
        /// </summary>
        /// <param name="firstBlock"></param>
        public void ClearExecutionFromBlock(BaseBlock firstBlock)
        {
            bool execute = false;
            // For a dashboard block only that block is cleared, but the output block is still
            // cleared below.
            if (firstBlock is DashboardBlock)
            {
                firstBlock.ClearExecute();
            }
            else
            {
                foreach (var block in _blockList)
                {
                    if (block.BlockId == firstBlock.BlockId)
                    {
                        execute = true;
                    }
                    if (execute)
                    {
                        block.ClearExecute();
                        _dashboardBlockList.Where(x => x.ParentBlock?.BlockId == block.BlockId).ToList().ForEach(b => b.ClearExecute());
                    }
                }
            }
            // The output block is always marked as not executed, so IsExecuted is false until a
            // later run.
            _outputBlock.ClearExecute();
        }

        /// <summary>
        /// Retrieves the specified datatable from a Calculator block
        /// Returns null if not found
        /// </summary>
        public DataTable GetCalculatorDataTable(Guid blockId, string tableName)
        {
            var calculateBlock = FindBlockBasedOnId(blockId) as CalculatorBlock;
            if (calculateBlock != null && calculateBlock.OutputData != null && calculateBlock.OutputData.Tables != null)
            {
                foreach (var table in calculateBlock.OutputData.Tables)
                {
                    if (table.TableName == tableName)
                    {
                        return table;
                    }
                }

                // The default datatable in a block sent back by a filter doesn't have the name Default
                // This is a hack to work around that
                if ((calculateBlock.OutputData.Tables.Length > 0) && (tableName == "Default"))
                {
                    return calculateBlock.OutputData.GetFirstTable();
                }
            }
            return null;
        }

        public DataTable GetCalculatorDataTableByIndex(Guid blockId, int tableIndex)
        {
            var calculateBlock = FindBlockBasedOnId(blockId) as CalculatorBlock;
            if (calculateBlock != null && calculateBlock.OutputData != null && calculateBlock.OutputData.Tables != null)
            {
                // Only the upper bound is checked. A negative tableIndex is not guarded here.
                if (calculateBlock.OutputData.Tables.Length > tableIndex)
                {
                    return calculateBlock.OutputData.Tables[tableIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Version number of notebook serialization
        /// This number increments when the JSON fromat changes
        /// </summary>
        public static int version = 3;

        public void SaveAnalysisPackage(string directory)
        {
            System.IO.Directory.CreateDirectory(directory);

            // Each block gets its own subfolder named after its BlockId. Blocks shares nothing
            // with the live list because it is a copy.
            foreach (var block in this.Blocks)
            {
                // Create subdirectory path: directory/BlockId
                var blockDirectory = System.IO.Path.Combine(directory, $"{block.BlockId}");

                // Call SaveBlockPackage on each block
                block.SaveBlockPackage(blockDirectory);
            }
        }

        /// <summary>
        /// Public method to set cached BaseKnowledge with timestamp tracking
        /// </summary>
        public void SetCachedBaseKnowledge(BaseKnowledge baseKnowledge, DateTime generatedDate)
        {
            _cachedBaseKnowledge = baseKnowledge;
            BaseKnowledgeGeneratedDate = generatedDate;
        }

        /// <summary>
        /// Clear the cached BaseKnowledge
        /// </summary>
        public void ClearBaseKnowledgeCache()
        {
            // All three are cleared together, so neither cache can be revived by an old timestamp.
            _cachedBaseKnowledge = null;
            BaseKnowledgeJson = null;
            BaseKnowledgeGeneratedDate = null;
        }

        /// <summary>
        /// Generate BaseKnowledge for this notebook by collecting the knowledge segments of all calculator blocks with output data
        /// The result is cached in memory and as JSON until the notebook hierarchy is modified
        /// </summary>
        /// <returns>BaseKnowledge containing the knowledge segments from all blocks</returns>
        public BaseKnowledge GenerateBaseKnowledge()
        {
            // An empty notebook returns a new empty result and is never cached.
            if (Blocks.Length == 0)
            {
                return new BaseKnowledge
                {
                    EntityType = "Notebook",
                    EntityName = Name,
                    MessageSections = new List<KnowledgeSegment>()
                };
            }

            // First check: memory cache (BaseKnowledge object)
            if (_cachedBaseKnowledge != null)
            {
                if (BaseKnowledgeGeneratedDate.HasValue)
                {
                    var latestModification = GetLatestModificationDateInHierarchy();

                    // Return cached if no modifications since generation
                    if (BaseKnowledgeGeneratedDate.Value >= latestModification)
                    {
                        return _cachedBaseKnowledge;
                    }
                }
            }

            // Second check: persistent cache (JSON string)
            // This allows cache to survive application restarts
            if (!string.IsNullOrWhiteSpace(BaseKnowledgeJson))
            {
                if (BaseKnowledgeGeneratedDate.HasValue)
                {
                    var latestModification = GetLatestModificationDateInHierarchy();

                    // Restore from JSON if no modifications since generation
                    if (BaseKnowledgeGeneratedDate.Value >= latestModification)
                    {
                        // When FromJson returns null, this falls through and the knowledge is
                        // generated again.
                        var restoredKnowledge = BaseKnowledge.FromJson(BaseKnowledgeJson);
                        if (restoredKnowledge != null)
                        {
                            // Restore to memory cache for faster subsequent access
                            SetCachedBaseKnowledge(restoredKnowledge, BaseKnowledgeGeneratedDate.Value);
                            return restoredKnowledge;
                        }
                    }
                }
            }

            // No valid cache found, generate new BaseKnowledge
            var mergedSegments = new List<KnowledgeSegment>();

            // Add notebook-level description if present
            if (!string.IsNullOrWhiteSpace(Description))
            {
                mergedSegments.Add(new KnowledgeSegment(
                    $"Notebook: {Name}",
                    $"Description: {Description}"
                ));
            }

            foreach (var baseBlock in Blocks)
            {
                if (baseBlock is CalculatorBlock block)
                {
                    // Generate base knowledge for this block
                    if (block.OutputData != null)
                    {
                        try
                        {
                            var blockKnowledge = block.GenerateBaseKnowledge();

                            // Add all segments from the block
                            // Segments with same Title will be NOT merged - they'll be displayed sequentially
                            mergedSegments.AddRange(blockKnowledge.MessageSections);
                        }
                        catch (Exception e)
                        {
                            // A block that fails is skipped and logged, so the result holds the
                            // segments from the other blocks.
                            Log.Error(e, $"Error generating base knowledge for block: {block.Title}");
                        }
                    }
                }
            }

            var result = new BaseKnowledge
            {
                EntityType = "Notebook",
                EntityName = Name,
                MessageSections = mergedSegments
            };

            // Cache the generated result (both memory and persistent)
            SetCachedBaseKnowledge(result, DateTime.UtcNow);

            // Also save to BaseKnowledgeJson for database persistence
            BaseKnowledgeJson = result.ToJson();

            return result;
        }
    }
}
