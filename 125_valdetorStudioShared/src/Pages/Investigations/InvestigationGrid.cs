/*
 * Builds the top-level rows of the investigations list and sorts them by ascending Order. The
 * one-argument constructor makes one row for each non-null investigation. The two-argument
 * constructor adds a row only for investigations that have no folder, plus one row per folder that
 * carries the investigations referencing that folder. The dialog reads GridRows to place new
 * folders and to renumber rows.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    public record InvestigationGrid
    {
        /// <summary>
        /// The initializer is overwritten by either constructor, and GridRows returns this list
        /// itself, not a copy, so edits made by callers such as ResetOrder change this grid.
        /// </summary>
        private readonly List<InvestigationGridRow> _gridRows = new List<InvestigationGridRow>();

        public List<InvestigationGridRow> GridRows => _gridRows;

        public InvestigationGrid(IEnumerable<InvestigationListItem> investigations)
        {
            _gridRows = BuildGrid(investigations);
        }

        public InvestigationGrid(IEnumerable<InvestigationListItem> investigations, IEnumerable<TblInvestigationFolder> folders)
        {
            _gridRows = BuildGrid(investigations, folders);
        }

        private List<InvestigationGridRow> BuildGrid(IEnumerable<InvestigationListItem> investigations)
        {
            var buildGrid = new List<InvestigationGridRow>();
            if (investigations != null)
            {
                foreach (var investigation in investigations)
                {
                    if (investigation != null)
                    {
                        buildGrid.Add(new InvestigationGridRow()
                        {
                            Investigation = investigation,
                            Order = investigation.InvestigationOrder
                        });
                    }
                }
            }
            // OrderBy is a stable sort, so rows with equal Order keep the order in which the
            // investigations were supplied.
            buildGrid = buildGrid.OrderBy(x => x.Order).ToList();
            return buildGrid;
        }

        private List<InvestigationGridRow> BuildGrid(IEnumerable<InvestigationListItem> investigations, IEnumerable<TblInvestigationFolder> folders)
        {
            var buildGrid = new List<InvestigationGridRow>();
            if (investigations != null)
            {
                foreach (var investigation in investigations)
                {
                    // Investigations that belong to a folder are left out of the top level; they
                    // appear only in their folder row's FolderInvestigations.
                    if (investigation != null && investigation.InvestigationFolderId == null)
                    {
                        buildGrid.Add(new InvestigationGridRow()
                        {
                            Investigation = investigation,
                            Order = investigation.InvestigationOrder
                        });
                    }
                }
            }

            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    // A folder whose name is already used by an earlier folder row is skipped, so
                    // among folders sharing a name only the first one supplied gets a row.
                    if (!buildGrid.Exists(x => x?.Folder?.FolderName == folder.FolderName))
                    {
                        buildGrid.Add(new InvestigationGridRow()
                        {
                            Folder = folder,
                            Order = folder.FolderOrder,
                            FolderInvestigations = GetInvestigationsForFolder(investigations, folder)
                        });
                    }
                }
            }

            buildGrid = buildGrid.OrderBy(x => x.Order).ToList();
            return buildGrid;
        }

        /// <summary>
        /// Returns null, not an empty list, when either input is null or no investigation
        /// references the folder, so FolderInvestigations is null for an empty folder.
        /// </summary>
        private List<InvestigationListItem> GetInvestigationsForFolder(IEnumerable<InvestigationListItem> investigations, TblInvestigationFolder investigationFolder)
        {
            if (investigations == null)
            {
                return null;
            }

            if (investigationFolder == null)
            {
                return null;
            }

            var items = investigations.Where(x => x.InvestigationFolderId == investigationFolder.InvestigationFolderId).ToList();
            return !items.Any() ? null : items;
        }
    }
}
