using System;
using System.Collections.Generic;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    /// <summary>
    /// One row of the investigations grid: a loose investigation, or a folder with the investigations it holds.
    /// </summary>
    public class InvestigationGridRow
    {
        /// <summary>The folder's id for a folder row, else the investigation's id; the row's data-id when rows are dragged.</summary>
        public Guid Id => Folder?.InvestigationFolderId ?? Investigation?.InvestigationId ?? Guid.Empty;

        public InvestigationListItem Investigation { get; set; }

        public TblInvestigationFolder Folder { get; set; }

        public List<InvestigationListItem> FolderInvestigations { get; set; }

        public decimal Order { get; set; }
    }
}
