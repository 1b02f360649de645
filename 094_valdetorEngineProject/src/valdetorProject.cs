using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Engine.Project
{
    /// <summary>
    /// this is the main class for a valdetor project.
    /// </summary>
    public class ValdetorProject
    {
        public Guid ProjectId { get; set; }
        public string ProjectName { get; set; }
        public Guid TenantId { get; set; }
        public string TenantName { get; set; }
        private List<ValdetorInvestigation> InvestigationList { get; set; }
        private List<ValdetorDashboard> DashboardsList { get; set; }
        private List<ValdetorEnrichment> EnrichmentList { get; set; }
        public DateTime LastTimeInUse { get; set; }
        public string LastUserDisplayName { get; set; }
        public string Description { get; set; }

        public string ThumbnailImage { get; set; }

        /// <summary>
        /// Returns null when no thumbnail is set; otherwise decodes it with
        /// ConvertBase64ToJpgByteArray, which needs a comma in the string.
        /// </summary>
        public byte[] GetThumbnailJpgArray()
        {
            if (ThumbnailImage != null)
            {
                return ConvertBase64ToJpgByteArray(ThumbnailImage);
            }

            return null;
        }

        /// <summary>
        /// Class constructor for the class
        /// </summary>
        /// <param name="tenantName">The unique name from the tennant.</param>
        public ValdetorProject(string tenantName)
        {
            ProjectName = "Default";
            TenantName = tenantName;
            InvestigationList = new List<ValdetorInvestigation>();
            DashboardsList = new List<ValdetorDashboard>();
            EnrichmentList = new List<ValdetorEnrichment>();
            LastTimeInUse = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns an array of all the dashboard blocks that are currently defined in the project.
        /// </summary>
        /// <returns>Returns a DashboardBlock array</returns>
        public DashboardBlock[] GetDashboardBlocks()
        {
            List<DashboardBlock> blockList = new List<DashboardBlock>();

            foreach (ValdetorInvestigation investigation in InvestigationList)
            {
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    foreach (DashboardBlock? block in notebook.DashboardBlocks)
                    {
                        if (block != null)
                        {
                            blockList.Add(block);
                        }
                    }
                }
            }

            return blockList.ToArray();
        }


        /// <summary>
        /// Returns an array of all the blocks that are currently defined in the project.
        /// </summary>
        /// <returns>Returns a BaseBlock array</returns>
        public BaseBlock[] GetAllBlocks()
        {
            HashSet<BaseBlock> blockSet = new HashSet<BaseBlock>();

            foreach (ValdetorInvestigation investigation in InvestigationList)
            {
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    foreach (DashboardBlock? block in notebook.DashboardBlocks)
                    {
                        if (block != null)
                        {
                            blockSet.Add(block);
                        }
                    }

                    foreach (BaseBlock block in notebook.Blocks)
                    {
                        if (block != null)
                        {
                            blockSet.Add(block);
                        }
                    }
                }
            }

            return blockSet.ToArray();
        }

        /// <summary>
        /// Returns a list of all the notbooks currently defined in the investigations of the project, ordered by name.
        /// </summary>
        /// <returns>Return a Valdetor Nnotebook List</returns>
        public List<ValdetorNotebook> GetAllNotebooks()
        {
            List<ValdetorNotebook> notebookList = new List<ValdetorNotebook>();

            foreach (ValdetorInvestigation investigation in InvestigationList)
            {
                notebookList.AddRange(investigation.NotebookList);
                notebookList = notebookList.OrderBy(n => n.Name).ToList();
            }

            return notebookList;
        }

        /// <summary>
        /// Finds the provided notebook based on the provided unique notebook id
        /// </summary>
        /// <param name="notebookId">The unique notebook id.</param>
        /// <returns>Returns the notebook or null if the notebook id is not found</returns>
        public ValdetorNotebook? FindNotebookById(Guid notebookId)
        {
            // SelectMany never returns null, so this check never returns. An empty project falls
            // through to FirstOrDefault and gives null.
            var notebooks = InvestigationList.SelectMany(x => x.NotebookList);

            if (notebooks == null)
            {
                return null;
            }

            return notebooks.FirstOrDefault(x => x.NotebookId == notebookId);
        }

        /// <summary>
        /// Method to find a block based on the blocl id
        /// </summary>
        /// <param name="blockId">The unique id of the block you are looking for</param>
        /// <returns>Either null or the Block</returns>
        public BaseBlock? FindBlockById(Guid? blockId)
        {
            if (!blockId.HasValue)
            {
                return null;
            }

            foreach (ValdetorInvestigation investigation in InvestigationList)
            {
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    // Must include the Dashboard Blocks as well.
                    foreach (var block in notebook.Blocks)
                    {
                        if (block.BlockId == blockId)
                            return block;
                    }

                    foreach (var block in notebook.DashboardBlocks)
                    {
                        if (block.BlockId == blockId)
                            return block;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For each notebook, each requested id is looked up in Blocks first and then in
        /// DashboardBlocks. If both hold that id, only the regular block is added. Results follow
        /// investigation and notebook order, then blockIds order. A repeated id, or one found in
        /// several notebooks, is added once per match. blockIds is enumerated once per notebook, so
        /// it should be a re-enumerable collection.
        /// </summary>
        public BaseBlock[] FindBlocksByIds(IEnumerable<Guid> blockIds)
        {
            var outputBlockList = new List<BaseBlock>();

            foreach (ValdetorInvestigation investigation in InvestigationList)
            {
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    foreach (var topBlockId in blockIds)
                    {
                        // Must include the Dashboard Blocks as well.
                        var itemBlock = notebook.Blocks.FirstOrDefault(b => b.BlockId.Equals(topBlockId));
                        var dashboardBlock = notebook.DashboardBlocks.FirstOrDefault(b => b.BlockId.Equals(topBlockId));

                        if (itemBlock != null)
                            outputBlockList.Add(itemBlock);
                        else if (dashboardBlock != null)
                            outputBlockList.Add(dashboardBlock);
                    }
                }
            }

            return outputBlockList.ToArray();
        }

        /// <summary>
        /// Find the notebook based on the block id
        /// </summary>
        /// <param name="blockId">The unqiue block id of the block you are looking for</param>
        /// <returns>Either null if the block is not found or the notebook</returns>
        public ValdetorNotebook? FindParentNotebook(Guid blockId)
        {
            ValdetorNotebook? parentNotebook = null;
            var block = FindBlockById(blockId);
            if (block != null)
            {
                parentNotebook = InvestigationList.SelectMany(i => i.NotebookList).FirstOrDefault(n => n.IsBlockInList(block));
            }

            return parentNotebook;
        }

        /// <summary>
        /// Public read only array of all the investigations that are part of this project.
        /// </summary>
        public ValdetorInvestigation[] Investigations
        {
            // Each read makes a new array copy. Changing the array does not change the project,
            // but the investigations in it are the same objects.
            get { return InvestigationList.ToArray(); }
        }

        /// <summary>
        /// Simple method that returns the number of investigations that are in the project
        /// </summary>
        public int InvestigationCount => InvestigationList.Count;

        /// <summary>
        /// Public read only array of all the Dashboards that are part of theis project.
        /// </summary>
        public ValdetorDashboard[] Dashboards
        {
            get { return DashboardsList.ToArray(); }
        }

        /// <summary>
        /// Public read only array of all the enrichments that are part of theis project.
        /// </summary>
        public ValdetorEnrichment[] Enrichments
        {
            get { return EnrichmentList.ToArray(); }
        }

        /// <summary>
        /// Method that will find the investigation that the selected notebook belongs to
        /// </summary>
        /// <param name="notebookId">The unique id of the notebook you are looking for investigations for</param>
        /// <returns>Will return null if the investigation is not found or the investigation</returns>
        public ValdetorInvestigation? FindInvestigationFromNotebook(Guid notebookId)
        {
            foreach (var investigation in InvestigationList)
            {
                ArgumentNullException.ThrowIfNull(investigation.MainNotebook, nameof(investigation.MainNotebook));
                if (investigation.MainNotebook.NotebookId == notebookId)
                {
                    return investigation;
                }

                var notebook = investigation.NotebookList.Where(n => n.NotebookId == notebookId).FirstOrDefault();
                if (notebook != null)
                {
                    return investigation;
                }
            }

            return null;
        }

        /// <summary>
        /// Method to find a notebook id and remove it from the list
        /// </summary>
        /// <param name="notebookId">The unqiue id of the notebook</param>
        public void RemoveNotebook(Guid notebookId)
        {
            foreach (var investigation in InvestigationList)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    if (notebook.NotebookId == notebookId)
                    {
                        investigation.NotebookList.Remove(notebook);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Method that will delete an investigation from the current project.
        /// </summary>
        /// <param name="investigationId">Then unique id of the investigation</param>
        public void DeleteInvestigation(Guid investigationId)
        {
            var investigation = InvestigationList.Where(p => p.InvestigationId == investigationId).FirstOrDefault();
            if (investigation != null)
            {
                InvestigationList.Remove(investigation);
            }
        }

        /// <summary>
        /// Method that will delete an Dashboard from the current project.
        /// </summary>
        /// <param name="dashboardId">Then unique id of the Dashboard</param>
        public void DeleteDashboard(Guid dashboardId)
        {
            var dashboard = DashboardsList.Where(d => d.DashboardId == dashboardId).FirstOrDefault();
            if (dashboard != null)
            {
                DashboardsList.Remove(dashboard);
            }
        }

        /// <summary>
        /// Method that will find an investigation based on the supplied investigation id
        /// </summary>
        /// <param name="investigationId">The unique id of the investigation you are looking for</param>
        /// <returns>Either the investigation or null</returns>
        public ValdetorInvestigation? FindInvestigationById(Guid investigationId)
        {
            return InvestigationList.Where(p => p.InvestigationId == investigationId).FirstOrDefault();
        }

        /// <summary>
        /// Method to find an investigation by name
        /// </summary>
        /// <param name="investigationName">The name of the investigation that you are looking for</param>
        /// <returns>Either the investigation or null if the investigation is not found</returns>
        public ValdetorInvestigation? FindInvestigationByName(string investigationName)
        {
            return InvestigationList.Where(p => string.Equals(p.Name, investigationName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Returns each investigation at most once, in project order, if any of its notebooks holds
        /// any of the ids in Blocks or DashboardBlocks.
        /// </summary>
        public List<ValdetorInvestigation> FindInvestigationsByBlockIds(IEnumerable<Guid> blockIds)
        {
            var foundInvestigations = new List<ValdetorInvestigation>();

            foreach (var investigation in InvestigationList)
            {
                foreach (ValdetorNotebook notebook in investigation.NotebookList)
                {
                    foreach (var blockId in blockIds)
                    {
                        // Must include the Dashboard Blocks as well.
                        var blockFound = notebook.Blocks.FirstOrDefault(b => b.BlockId.Equals(blockId));
                        var dashboardBlock = notebook.DashboardBlocks.FirstOrDefault(b => b.BlockId.Equals(blockId));

                        if (blockFound != null || dashboardBlock != null)
                        {
                            // Contains does a linear search, so the cost grows with the number of
                            // investigations found.
                            if (!foundInvestigations.Contains(investigation))
                            {
                                foundInvestigations.Add(investigation);
                            }
                        }
                    }
                }
            }

            return foundInvestigations;
        }

        /// <summary>
        /// Does a given name already exist as an investigation
        /// </summary>
        /// <param name="investigationName">The invetigation name</param>
        /// <returns>returns true if the investigation already exists</returns>
        public bool DoesNameExist(string investigationName)
        {
            return InvestigationList.Any(x => string.Equals(x.Name, investigationName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Add a new investigation to the project at the end of the list.  If an investigation with the same id already exists it is not added again.
        /// </summary>
        /// <param name="newInvestigation">A reference to the investigation being added to this project.</param>
        public void AddInvestigation(ValdetorInvestigation newInvestigation)
        {
            lock (InvestigationList)
            {
                var investigation = FindInvestigationById(newInvestigation.InvestigationId);
                if (investigation == null)
                {
                    InvestigationList.Add(newInvestigation);
                }
            }
        }

        /// <summary>
        /// Add an enrichment ot the list.
        /// </summary>
        /// <param name="enrichment"></param>
        public void AddEnrichment(ValdetorEnrichment enrichment)
        {
            if (!EnrichmentList.Contains(enrichment))
            {
                EnrichmentList.Add(enrichment);
            }
        }

        /// <summary>
        /// Flattens the notebooks of every enrichment in list order. An enrichment with no
        /// notebooks adds nothing.
        /// </summary>
        public List<ValdetorEnrichmentNotebook> GetEnrichmentNotebooks()
        {
            var notebooks = new List<ValdetorEnrichmentNotebook>();

            foreach (var item in EnrichmentList)
            {
                notebooks.AddRange(item.NotebookList);
            }

            return notebooks;
        }

        /// <summary>
        /// Based on the passed list will order the investigations in the project by the list provided starting at index 0.  All investigations do need t0 be in the list.
        /// </summary>
        /// <param name="sortedId">A List of Guids of all the investigations</param>
        public void OrderInvestigationsByIds(List<Guid> sortedId)
        {
            // Investigations are ordered by their index in sortedId. An id missing from the list
            // gets -1 and sorts ahead of all listed ones. OrderBy is stable, so missing ids keep
            // their previous order among themselves.
            InvestigationList = InvestigationList.OrderBy(i => sortedId.IndexOf(i.InvestigationId)).ToList();
        }

        /// <summary>
        /// Based on the passed list will order the Dashboards in the project by the list provided starting at index 0.  All Dashboards do need t0 be in the list.
        /// </summary>
        /// <param name="sortedId">A List of Guids of all the Dashboards</param>
        public void OrderDashboardsByIds(List<Guid> sortedId)
        {
            // Dashboards are ordered by their index in sortedId. An id missing from the list gets
            // -1 and moves to the front, keeping its earlier relative order.
            DashboardsList = DashboardsList.OrderBy(d => sortedId.IndexOf(d.DashboardId)).ToList();
        }

        /// <summary>
        /// Check all notebooks and if any of them are using the specified dataset the notebook will be marked as needing to be reexecuted.
        /// Executed notebooks of those investigations are cleared and added to the execution queue.
        /// </summary>
        /// <param name="datasetId">The dataset the nodebooks should be refering to.</param>
        /// <return>None</return>
        public void ReExecuteNotebooksIfTheyUseDataset(Guid datasetId, bool removeLogFromInvestigations = true)
        {
            ReExecuteInvestigationList(InvestigationList, datasetId, removeLogFromInvestigations);
        }

        /// <summary>
        /// Only investigations bound to datasetId are touched. If any of their notebooks has run,
        /// the main notebook is cleared first and the log is optionally removed. Then every
        /// notebook that has run is cleared and queued again.
        /// </summary>
        private static void ReExecuteInvestigationList(List<ValdetorInvestigation> investigationList, Guid datasetId,
            bool removeLogFromInvestigations)
        {
            foreach (var investigation in investigationList)
            {
                if (investigation.DatasetId == datasetId)
                {
                    // This check is made before any notebook is cleared, so it sees the state as
                    // it was on entry.
                    if (investigation.NotebookList.Any(p => p.IsExecuted))
                    {
                        // An investigation on this dataset that has executed notebooks but no main
                        // notebook throws here, and the remaining investigations are not
                        // processed.
                        ArgumentNullException.ThrowIfNull(investigation.MainNotebook, nameof(investigation.MainNotebook));
                        investigation.MainNotebook.ClearExecuteAll();
                        if (removeLogFromInvestigations)
                        {
                            investigation.RemoveLog();
                        }
                    }

                    foreach (var notebook in investigation.NotebookList)
                    {
                        // Notebooks that never ran are not queued; only ones that had results are
                        // run again.
                        if (notebook.IsExecuted)
                        {
                            notebook.ClearExecuteAll();
                            ExecutionQueue.Instance.AddToQueue(notebook);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the string "N/A" when no dashboard block has the id, and throws when the block
        /// exists but has no Output. Callers get an object, so they must handle both the string and
        /// the output value.
        /// </summary>
        public object GetDashboardBlockValue(Guid blockId)
        {
            var block = GetDashboardBlocks().FirstOrDefault(p => p.BlockId == blockId);
            if (block != null)
            {
                // A missing Output is treated as an error, not as "N/A".
                ArgumentNullException.ThrowIfNull(block.Output, nameof(block.Output));
                return block.Output.OutputValue;
            }

            return "N/A";
        }

        /// <summary>
        /// Will find the dashboard panel based on the provided dashboard id
        /// </summary>
        /// <param name="dashboardId">The id of the dashboard.</param>
        /// <returns></returns>
        public ValdetorDashboard? FindDashboardById(Guid dashboardId)
        {
            return DashboardsList.Where(p => p.DashboardId == dashboardId).FirstOrDefault();
        }

        /// <summary>
        /// Add a new Dashboard to the project
        /// </summary>
        /// <param name="name">The name of the new Dashboard</param>
        /// <param name="description">the description of the new Dashboard</param>
        /// <returns>Returns the new ValdetorDashboard object.</returns>
        public ValdetorDashboard AddDashboard(string name, string? description = null)
        {
            var newDashboard = new ValdetorDashboard(name)
            {
                Description = description
            };

            DashboardsList.Add(newDashboard);

            return newDashboard;
        }

        /// <summary>
        /// As with enrichments, duplicates are detected by Contains, not by DashboardId.
        /// </summary>
        public void AddDashboard(ValdetorDashboard valdetorDashboard)
        {
            if (!DashboardsList.Contains(valdetorDashboard))
            {
                DashboardsList.Add(valdetorDashboard);
            }
        }

        /// <summary>
        /// Gives "N/A" when the panel's input block is not found or its ParentBlock is not a
        /// CalculatorBlock.
        /// </summary>
        public string GetCalculationOperatorFromPanelBlockId(DashboardPanelBase panel)
        {
            string result = "N/A";

            var block = FindBlockById(panel.InputBlockId);
            if (block != null)
            {
                if (block.ParentBlock is CalculatorBlock calculateBlock)
                {
                    result = calculateBlock.GetOperatorTypeName();
                }
            }

            return result;
        }

        public string CreateNewUniqueInvestigationName() => CreateNewUniqueInvestigationName("Investigation 1");

        /// <summary>
        /// Returns the name as given if no investigation has exactly that name. Otherwise it counts
        /// up from the name's trailing number. With "Investigation 1" and "Investigation 2" taken,
        /// it returns "Investigation 3".
        /// </summary>
        public string CreateNewUniqueInvestigationName(string name)
        {
            // This comparison is ordinal and case-sensitive, unlike DoesNameExist and
            // FindInvestigationByName, which ignore case.
            var nameList = Investigations.Select(p => p.Name);
            if (!nameList.Contains(name))
            {
                return name;
            }

            // First remove any number on the existing name
            (var trimmedName, int number) = RemoveNumberFromEnd(name);
            // The pre-increment means a name with no trailing number starts at 1, so "Sales"
            // becomes "Sales 1".
            var newInvestigationName = $"{trimmedName} {++number}";
            // nameList is a lazy query over a snapshot array, so each Contains scans every
            // investigation again.
            while (nameList.Contains(newInvestigationName))
            {
                number++;
                newInvestigationName = $"{trimmedName} {number}";
            }

            return newInvestigationName;
        }

        /// <summary>
        /// Splits a trailing number off a name, ignoring round brackets. "Investigation 4" gives
        /// ("Investigation", 4), "Report (2)" gives ("Report", 2), and "Sales" gives ("Sales", 0).
        /// </summary>
        public static (string name, int number) RemoveNumberFromEnd(string name)
        {
            var positionOfSpace = name.LastIndexOf(" ");
            // The check is > 0, not >= 0, so a space at index 0 is not treated as a separator and
            // a name like " 5" comes back unchanged with 0.
            if (positionOfSpace > 0)
            {
                // The substring still starts with the space, and Trim removes it before parsing.
                var potentialNumber = name.Substring(positionOfSpace, name.Length - positionOfSpace).Replace("(", "").Replace(")", "").Trim();
                if (int.TryParse(potentialNumber, out var number))
                {
                    return (name.Substring(0, positionOfSpace), number);
                }
            }

            return (name, 0);
        }

        /// <summary>
        /// Based on a list of block ids return the distinct notebooks that contain them
        /// </summary>
        /// <param name="notebookBlockIdsArray">The block ids to look for</param>
        /// <returns>The list of notebooks holding the blocks</returns>
        public List<ValdetorNotebook> GetAllNotebooksForBlocks(Guid[] notebookBlockIdsArray)
        {
            List<ValdetorNotebook> foundNotebookList = new List<ValdetorNotebook>();
            foreach (Guid blockId in notebookBlockIdsArray)
            {
                var notebook = FindParentNotebook(blockId);
                if (notebook != null)
                {
                    foundNotebookList.Add(notebook);
                }
            }

            return foundNotebookList.DistinctBy(x => x.NotebookId).ToList();
        }

        /// <summary>
        /// Takes a data-URL style string and decodes only the text after the first comma, so
        /// "data:image/jpeg;base64,AAAA" decodes "AAAA". A string without a comma throws
        /// IndexOutOfRangeException, and text after a second comma is ignored.
        /// </summary>
        public byte[] ConvertBase64ToJpgByteArray(String base64Image)
        {
            String[] strBase64Data;

            strBase64Data = base64Image.Split(',');

            var returnValue = Convert.FromBase64String(strBase64Data[1]);

            return returnValue;
        }

        /// <summary>
        /// Find a block in a project by name.  If multiple blocks with the same name are found the first one will be returned.
        /// </summary>
        /// <param name="blockName">The name of the block to find</param>
        /// <returns></returns>
        public BaseBlock? FindBlockByName(string blockName)
        {
            if (string.IsNullOrWhiteSpace(blockName))
                return null;

            foreach (var investigation in InvestigationList)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    // Search in regular blocks
                    foreach (var block in notebook.Blocks)
                    {
                        if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                            return block;
                    }

                    // Search in dashboard blocks
                    foreach (var block in notebook.DashboardBlocks)
                    {
                        if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                            return block;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find all block in a project by their name.
        /// </summary>
        /// <param name="blockName">The name of the block to find</param>
        /// <returns></returns>
        public List<BaseBlock> FindAllBlocksByName(string blockName)
        {
            var returnList = new List<BaseBlock>();

            if (string.IsNullOrWhiteSpace(blockName))
                return returnList;

            foreach (var investigation in InvestigationList)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    // Search in regular blocks
                    foreach (var block in notebook.Blocks)
                    {
                        if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                            returnList.Add(block);
                    }

                    // Search in dashboard blocks
                    foreach (var block in notebook.DashboardBlocks)
                    {
                        if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                            returnList.Add(block);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Finds a block by name within a specific notebook
        /// </summary>
        public BaseBlock? FindBlockByNameInNotebook(Guid notebookId, string blockName)
        {
            if (string.IsNullOrWhiteSpace(blockName))
                return null;

            var notebook = FindNotebookById(notebookId);
            if (notebook == null)
                return null;

            // Search in regular blocks
            foreach (var block in notebook.Blocks)
            {
                if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                    return block;
            }

            // Search in dashboard blocks
            foreach (var block in notebook.DashboardBlocks)
            {
                if (block.Title != null && string.Equals(block.Title, blockName, StringComparison.OrdinalIgnoreCase))
                    return block;
            }

            return null;
        }

        /// <summary>
        /// Find the first notebook with the specified name
        /// </summary>
        public ValdetorNotebook? FindNotebookByName(string notebookName)
        {
            if (string.IsNullOrWhiteSpace(notebookName))
                return null;

            foreach (var investigation in InvestigationList)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    if (string.Equals(notebook.Name, notebookName, StringComparison.OrdinalIgnoreCase))
                        return notebook;
                }
            }

            return null;
        }

        /// <summary>
        /// Find all notebooks with the specified name across all investigations
        /// </summary>
        public List<ValdetorNotebook> FindAllNotebooksByName(string notebookName)
        {
            var returnList = new List<ValdetorNotebook>();

            if (string.IsNullOrWhiteSpace(notebookName))
                return returnList;

            foreach (var investigation in InvestigationList)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    if (string.Equals(notebook.Name, notebookName, StringComparison.OrdinalIgnoreCase))
                        returnList.Add(notebook);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Find notebook by name within a specific investigation
        /// </summary>
        public ValdetorNotebook? FindNotebookByNameInInvestigation(Guid investigationId, string notebookName)
        {
            if (string.IsNullOrWhiteSpace(notebookName))
                return null;

            var investigation = FindInvestigationById(investigationId);
            if (investigation == null)
                return null;

            foreach (var notebook in investigation.NotebookList)
            {
                if (string.Equals(notebook.Name, notebookName, StringComparison.OrdinalIgnoreCase))
                    return notebook;
            }

            return null;
        }

        /// <summary>
        /// Find the first investigation that is marked as base knowledge for a given dataset
        /// </summary>
        public ValdetorInvestigation? FindFirstBaseKnowledgeInvestigation(Guid datasetId)
        {
            return InvestigationList.FirstOrDefault(i => i.DatasetId == datasetId && i.IsBaseKnowledge);
        }

        /// <summary>
        /// Find dashboard by name
        /// </summary>
        /// <param name="dashboardName">The name of the dashboard to find</param>
        /// <returns>The dashboard if found, otherwise null</returns>
        public ValdetorDashboard? FindDashboardByName(string dashboardName)
        {
            if (string.IsNullOrWhiteSpace(dashboardName))
                return null;

            foreach (var dashboard in DashboardsList)
            {
                if (string.Equals(dashboard.Name, dashboardName, StringComparison.OrdinalIgnoreCase))
                    return dashboard;
            }

            return null;
        }

        /// <summary>
        /// Find all dashboards with the specified name
        /// </summary>
        /// <param name="dashboardName">The name of dashboards to find</param>
        /// <returns>List of dashboards with the specified name</returns>
        public List<ValdetorDashboard> FindAllDashboardsByName(string dashboardName)
        {
            var dashboardList = new List<ValdetorDashboard>();

            if (string.IsNullOrWhiteSpace(dashboardName))
                return dashboardList;

            foreach (var dashboard in DashboardsList)
            {
                if (string.Equals(dashboard.Name, dashboardName, StringComparison.OrdinalIgnoreCase))
                    dashboardList.Add(dashboard);
            }

            return dashboardList;
        }

        /// <summary>
        /// Find enrichment by name
        /// </summary>
        /// <param name="enrichmentName">The name of the enrichment to find</param>
        /// <returns>The enrichment if found, otherwise null</returns>
        public ValdetorEnrichment? FindEnrichmentByName(string enrichmentName)
        {
            if (string.IsNullOrWhiteSpace(enrichmentName))
                return null;

            foreach (var enrichment in EnrichmentList)
            {
                if (string.Equals(enrichment.Name, enrichmentName, StringComparison.OrdinalIgnoreCase))
                    return enrichment;
            }

            return null;
        }

        /// <summary>
        /// Find all enrichments with the specified name
        /// </summary>
        /// <param name="enrichmentName">The name of enrichments to find</param>
        /// <returns>List of enrichments with the specified name</returns>
        public List<ValdetorEnrichment> FindAllEnrichmentsByName(string enrichmentName)
        {
            var enrichmentList = new List<ValdetorEnrichment>();

            if (string.IsNullOrWhiteSpace(enrichmentName))
                return enrichmentList;

            foreach (var enrichment in EnrichmentList)
            {
                if (string.Equals(enrichment.Name, enrichmentName, StringComparison.OrdinalIgnoreCase))
                    enrichmentList.Add(enrichment);
            }

            return enrichmentList;
        }
    }
}
