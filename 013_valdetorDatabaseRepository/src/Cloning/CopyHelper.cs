/*
 * Copies investigations, their notebooks and their blocks within the database. Every copied record
 * gets a new Guid, and a dictionary from old to new ids re-points each block's ParentId.
 * CopyInvestigation first runs CopyInvestigationOnly, which checks that the two datasets match,
 * refuses a name already used in the destination project, and creates the investigation, its
 * "~~MAIN~~" notebook and that notebook's blocks. It then runs CopyInvestigationNotebooks, which
 * passes each other notebook to CopyNotebook. CopyNotebook needs the destination main notebook to
 * exist, so that order matters. CopyNotebook, CopyInvestigationOnly and CopyInvestigation turn
 * exceptions into failed CopyResult messages.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Implementation;
using System;
using System.Text;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Cloning
{
    /// <summary>
    /// Helper to handle copying notebooks, blocks, datasets and investigations
    /// </summary>
    public class CopyHelper
    {
        /// <summary>
        /// Copy a notebook where the destination has the same source
        /// </summary>
        /// <param name="db"></param>
        /// <param name="destinationInvestigation"></param>
        /// <param name="sourceNotebook"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static CopyResult CopyNotebook(ValdetorDatabase db, Guid userId, TblInvestigation sourceInvestigation, TblNotebook sourceNotebook, TblInvestigation destinationInvestigation)
        {
            // Exceptions from the ThrowIfNull checks, a duplicate key in replaceGuids or a missing
            // parent id in CopyBlocks end up in the catch below and are reported with an "Error: "
            // prefix.
            try
            {
                // The default constructor leaves Success false, so each early return below reports
                // failure and only the last step sets it true.
                CopyResult result = new CopyResult();
                // The datasets behind both investigations must agree on their column settings.
                // AddRange copies each mismatch message and keeps Success false.
                var compare = AreInvestigationsAMatch(db, sourceInvestigation, destinationInvestigation);
                if (!compare.Success)
                {
                    result.AddRange(compare.ErrorMessages.ToArray());
                    return result;
                }

                // A notebook with the same name in the destination investigation stops the copy
                // before anything is added.
                var testNotebook = db.Notebooks.Find(destinationInvestigation.InvestigationId, sourceNotebook.Name);
                if (testNotebook != null)
                {
                    result.Add($"Notebook: [{testNotebook.Name}] already exist");
                    return result;
                }

                Dictionary<Guid, Guid> replaceGuids = new Dictionary<Guid, Guid>();

                // Blocks whose ParentId is the source main notebook must be re-pointed at the
                // destination main notebook. That is why both main notebooks are looked up and
                // must exist.
                var sourceMainNotebook = db.Notebooks.Find(sourceInvestigation.InvestigationId, "~~MAIN~~");
                var destinationMainNotebook = db.Notebooks.Find(destinationInvestigation.InvestigationId, "~~MAIN~~");
                ArgumentNullException.ThrowIfNull(sourceMainNotebook, nameof(sourceMainNotebook));
                ArgumentNullException.ThrowIfNull(destinationMainNotebook, nameof(destinationMainNotebook));
                replaceGuids.Add(sourceMainNotebook.NotebookId, destinationMainNotebook.NotebookId);

                // Copy the notebook
                Guid newNotebookId = Guid.NewGuid();
                // Blocks parented directly on the copied notebook resolve through this entry to
                // the new notebook id.
                replaceGuids.Add(sourceNotebook.NotebookId, newNotebookId);

                // The copy keeps description, order and type, but records the calling user as its
                // creator.
                var destinationNotebook = new TblNotebook()
                {
                    CreatedBy = userId,
                    Description = sourceNotebook.Description,
                    InvestigationId = destinationInvestigation.InvestigationId,
                    Name = sourceNotebook.Name,
                    NotebookId = newNotebookId,
                    NotebookOrder = sourceNotebook.NotebookOrder,
                    NotebookType = sourceNotebook.NotebookType
                };
                db.Notebooks.Add(destinationNotebook);

                var blocks = db.Blocks.GetNotebookBlocks(sourceNotebook.NotebookId);
                // CopyBlocks adds every source block id to the same replaceGuids map, after the
                // two notebook entries above.
                CopyBlocks(db, userId, replaceGuids, destinationNotebook, blocks);

                result.Success = true;
                return result;
            }
            catch (Exception ex) 
            {
                var result = new CopyResult();
                result.Add("Error: " + ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Works in two passes because a block's parent can be another block that comes later in
        /// the array. Example: A (parent = notebook n) and B (parent = A). Pass one gives the map
        /// n→n', A→A', B→B'. Pass two sets A's parent to n' and B's parent to A'. A ParentId that
        /// is not in the map throws KeyNotFoundException.
        /// </summary>
        private static void CopyBlocks(ValdetorDatabase db, Guid userId, Dictionary<Guid, Guid> replaceGuids, TblNotebook destinationNotebook, TblBlock[] sourceBlocks)
        {
            // Copy the blocks
            List<TblBlock> blockToAdd = new List<TblBlock>();
            foreach (var block in sourceBlocks)
            {
                var newBlock = new TblBlock()
                {
                    BlockDescription = block.BlockDescription,
                    BlockId = block.BlockId,
                    BlockOperatorName = block.BlockOperatorName,
                    BlockOutput = block.BlockOutput,
                    BlockSettings = block.BlockSettings,
                    BlockTitle = block.BlockTitle,
                    BlocktypeId = block.BlocktypeId,
                    CreatedBy = userId,
                    NotebookId = block.NotebookId,
                    ParentId = block.ParentId,
                    CopiedFromId = block.BlockId
                };
                // The new id overwrites the source BlockId set in the initializer, while
                // CopiedFromId keeps the source id as a link back.
                var newBlockId = Guid.NewGuid();
                // Dictionary.Add throws ArgumentException if the same source block id appears
                // twice or is already mapped.
                replaceGuids.Add(block.BlockId, newBlockId);
                newBlock.BlockId = newBlockId;
                newBlock.NotebookId = destinationNotebook.NotebookId;
                blockToAdd.Add(newBlock);
            }

            // By now every block id is in replaceGuids, so parent lookups no longer depend on
            // block order.
            foreach (var block in blockToAdd)
            {
                block.ParentId = replaceGuids[block.ParentId];
                db.Blocks.Add(block);
            }
        }

        /// <summary>
        /// Copy the investigation with all of its notebooks and blocks.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <param name="sourceInvestigation"></param>
        /// <param name="destinationDataset"></param>
        /// <returns></returns>
        public static CopyResult CopyInvestigation(ValdetorDatabase db, Guid userId, TblInvestigation sourceInvestigation, TblDataset destinationDataset)
        {
            try
            {
                // On success, CopyInvestigationOnly puts the new investigation's id in RecordId,
                // which is what allows the reload below.
                var result = CopyInvestigationOnly(db, userId, sourceInvestigation, destinationDataset);
                if (!result.Success)
                    return result;

                // If Get cannot return the investigation just added, ThrowIfNull raises and the
                // catch returns the message without the "Error: " prefix used by CopyNotebook.
                var destinationInvestigation = db.Investigations.Get(result.RecordId);
                ArgumentNullException.ThrowIfNull(destinationInvestigation, nameof(destinationInvestigation));
                // The main notebook already exists in the destination at this point, which
                // CopyNotebook requires.
                return CopyInvestigationNotebooks(db, userId, sourceInvestigation, destinationInvestigation);
            }
            catch (Exception ex)
            {
                var result = new CopyResult();
                result.Add(ex.Message ?? "");
                return result;
            }
        }

        /// <summary>
        /// Copies each notebook except the main one, in the order GetAll returns them. It returns
        /// the first failing result unchanged, and notebooks added before that failure are not
        /// removed. No notebooks means success. This method has no try block, so an exception from
        /// GetAll reaches its caller.
        /// </summary>
        public static CopyResult CopyInvestigationNotebooks(ValdetorDatabase db, Guid userId, TblInvestigation sourceInvestigation, TblInvestigation destinationInvestigation)
        {
            var sourceNotebooks = db.Notebooks.GetAll(sourceInvestigation.InvestigationId);

            foreach (var notebook in sourceNotebooks)
            {
                // Copying the main notebook here would always fail, because CopyNotebook finds a
                // "~~MAIN~~" notebook already present in the destination.
                if (notebook.Name != "~~MAIN~~")
                {
                    // Each call compares the datasets again and rebuilds its own replaceGuids map.
                    var result = CopyNotebook(db, userId, sourceInvestigation, notebook, destinationInvestigation);
                    if (!result.Success)
                        return result;
                }
            }

            return new CopyResult(true);
        }

        /// <summary>
        /// copy the investigation and its main notebook
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <param name="sourceInvestigation"></param>
        /// <param name="destinationDataset"></param>
        /// <returns></returns>
        public static CopyResult CopyInvestigationOnly(ValdetorDatabase db, Guid userId, TblInvestigation sourceInvestigation, TblDataset destinationDataset)
        {
            try
            {
                // The source dataset comes from the investigation itself, so the caller only
                // supplies the destination dataset.
                var dataset = db.Datasets.Get(sourceInvestigation.DatasetId);
                ArgumentNullException.ThrowIfNull(dataset, "sourceDataset");

                var datasetCompare = AreDatasetsAMatch(dataset, destinationDataset);
                if (!datasetCompare.Success)
                {
                    var compareResult = new CopyResult();
                    compareResult.AddRange(datasetCompare.ErrorMessages.ToArray());
                    return compareResult;
                }

                // Names are checked within the destination dataset's project, not only within the
                // dataset.
                var testExistence = db.Investigations.FindByName(destinationDataset.ProjectId, sourceInvestigation.InvestigationName);
                if (testExistence != null)
                {
                    var testExistenceResult = new CopyResult();
                    testExistenceResult.Add("Investigation: " + sourceInvestigation.InvestigationName + " already exists");
                    return testExistenceResult;
                }

                // The copy belongs to the destination dataset and takes that dataset's ProjectId.
                var destinationInvestigation = new TblInvestigation()
                {
                    CreatedBy = userId,
                    DatasetId = destinationDataset.DatasetId,
                    InvestigationDescription = sourceInvestigation.InvestigationDescription,
                    InvestigationName = sourceInvestigation.InvestigationName,
                    ProjectId = destinationDataset.ProjectId,
                    InvestigationId = Guid.NewGuid()
                };
                db.Investigations.Add(destinationInvestigation);

                // Copy the main notebook
                var mainNotebook = db.Notebooks.Find(sourceInvestigation.InvestigationId, "~~MAIN~~");
                // If the source has no main notebook, the exception is raised after the
                // investigation was added, and the catch below reports it.
                ArgumentNullException.ThrowIfNull(mainNotebook, "sourceMainNotebook");

                // Only the description is copied from the source main notebook. NotebookOrder and
                // NotebookType keep their default values.
                var destinationMainNotebook = new TblNotebook()
                {
                    CreatedBy = userId,
                    Description = mainNotebook.Description,
                    InvestigationId = destinationInvestigation.InvestigationId,
                    Name = "~~MAIN~~",
                    NotebookId = Guid.NewGuid()
                };
                db.Notebooks.Add(destinationMainNotebook);

                Dictionary<Guid, Guid> replaceGuids = new Dictionary<Guid, Guid>();
                // This map starts with just the main-notebook pair, so blocks here can only have
                // parents among the main notebook and its own blocks.
                replaceGuids.Add(mainNotebook.NotebookId, destinationMainNotebook.NotebookId);

                // Copy the blocks
                var blocks = db.Blocks.GetNotebookBlocks(mainNotebook.NotebookId);
                CopyBlocks(db, userId, replaceGuids, destinationMainNotebook, blocks);

                // RecordId is set only on this success path; in every other result it stays
                // Guid.Empty.
                return new CopyResult(true) { RecordId = destinationInvestigation.InvestigationId };
            }
            catch (Exception ex) 
            {
                var result = new CopyResult();
                result.Add(ex.Message ?? "");
                return result;
            }
        }

        /// <summary>
        /// Loads the dataset behind each investigation and compares them. A missing dataset throws,
        /// and the caller's catch reports it.
        /// </summary>
        private static DataSetsCompare AreInvestigationsAMatch(ValdetorDatabase db, TblInvestigation sourceInvestigation, TblInvestigation destinationInvestigation)
        {
            var sourceDataset = db.Datasets.Get(sourceInvestigation.DatasetId);
            var destinationDataset = db.Datasets.Get(destinationInvestigation.DatasetId);
            ArgumentNullException.ThrowIfNull(sourceDataset, nameof(sourceDataset));
            ArgumentNullException.ThrowIfNull(destinationDataset, nameof(destinationDataset));
            return AreDatasetsAMatch(sourceDataset, destinationDataset);
        }

        /// <summary>
        /// Checks eight settings: six column names, the process name and two flags. Each mismatch
        /// adds its own message, so the caller sees all differences at once rather than only the
        /// first. Identical datasets give Success true and no messages.
        /// </summary>
        private static DataSetsCompare AreDatasetsAMatch(TblDataset sourceDataset, TblDataset destinationDataset)
        {
            // Success starts true because Add is what switches it to false.
            var result = new DataSetsCompare() { Success = true };

            // test the column attributes
            if (sourceDataset.ActivityColumnName != destinationDataset.ActivityColumnName)
                result.Add($"sourceDataset.ActivityColumnName[{sourceDataset.ActivityColumnName}] != destinationDataset.ActivityColumnName[{destinationDataset.ActivityColumnName}]");
            if (sourceDataset.CaseIdColumnName != destinationDataset.CaseIdColumnName)
                result.Add($"sourceDataset.CaseIdColumnName[{sourceDataset.CaseIdColumnName}] != destinationDataset.CaseIdColumnName[{destinationDataset.CaseIdColumnName}]");
            if (sourceDataset.BeginTimeColumnName != destinationDataset.BeginTimeColumnName)
                result.Add($"sourceDataset.EndTimeColumnName[{sourceDataset.BeginTimeColumnName}] != destinationDataset.EndTimeColumnName[{destinationDataset.BeginTimeColumnName}]");
            if (sourceDataset.ExpectedOrderColumnName != destinationDataset.ExpectedOrderColumnName)
                result.Add($"sourceDataset.ExpectedOrderColumnName[{sourceDataset.ExpectedOrderColumnName}] != destinationDataset.ExpectedOrderColumnName[{destinationDataset.ExpectedOrderColumnName}]");
            if (sourceDataset.ProcessName != destinationDataset.ProcessName)
                result.Add($"sourceDataset.ProcessName[{sourceDataset.ProcessName}] != destinationDataset.ProcessName[{destinationDataset.ProcessName}]");
            if (sourceDataset.ResourceColumnName != destinationDataset.ResourceColumnName)
                result.Add($"sourceDataset.ResourceColumnName[{sourceDataset.ResourceColumnName}] != destinationDataset.ResourceColumnName[{destinationDataset.ResourceColumnName}]");
            if (sourceDataset.TimeColumnName != destinationDataset.TimeColumnName)
                result.Add($"sourceDataset.StartTimeColumnName[{sourceDataset.TimeColumnName}] != destinationDataset.StartTimeColumnName[{destinationDataset.TimeColumnName}]");

            if (sourceDataset.UseDateOnlySorting != destinationDataset.UseDateOnlySorting)
                result.Add($"sourceDataset.UseDateOnlySorting[{sourceDataset.UseDateOnlySorting}] != destinationDataset.UseDateOnlySorting[{destinationDataset.UseDateOnlySorting}]");
            if (sourceDataset.UseOnlyEventColumns != destinationDataset.UseOnlyEventColumns)
                result.Add($"sourceDataset.UseOnlyEventColumns[{sourceDataset.UseOnlyEventColumns}] != destinationDataset.UseOnlyEventColumns[{destinationDataset.UseOnlyEventColumns}]");

            return result;
        }
    }

    /// <summary>
    /// return a copy result to the caller so they will understand if the process worked or not
    /// </summary>
    public class CopyResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// Holds the failure messages. The list is empty whenever Success was set true through the
        /// constructor.
        /// </summary>
        public List<string> ErrorMessages { get; set; }

        /// <summary>
        /// Guid.Empty unless CopyInvestigationOnly succeeded.
        /// </summary>
        public Guid RecordId { get; set; }

        public CopyResult()
        {
            ErrorMessages = new List<string>();
        }

        public CopyResult(bool success)
        {
            ErrorMessages = new List<string>();
            Success = success;
        }

        /// <summary>
        /// Any added message marks the whole result as failed, even one that was already
        /// successful.
        /// </summary>
        public void Add(string message)
        {
            ErrorMessages.Add(message);
            this.Success = false;
        }

        /// <summary>
        /// Puts a newline after each message. With no messages the result is an empty string.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            foreach (var error in ErrorMessages)
            {
                result.Append(error);
                result.Append(Environment.NewLine);
            }
            return result.ToString();
        }

        /// <summary>
        /// Used to carry dataset mismatch messages into a copy result; it always marks the result
        /// as failed.
        /// </summary>
        internal void AddRange(string[] errors)
        {
            ErrorMessages.AddRange(errors);
            this.Success = false;
        }
    }
}
