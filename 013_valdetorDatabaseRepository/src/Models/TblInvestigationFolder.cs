using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblInvestigationFolder table in the Azure Sql Database.
/// </summary>
public partial class TblInvestigationFolder
{
   public Guid InvestigationFolderId { get; set; }

   public Guid ProjectId { get; set; }
   public string FolderName { get; set; }
   public string FolderDescription { get; set; }
   public DateTime DateCreated { get; set; }
   public DateTime? DateModified { get; set; }
   public Guid? CreatedBy { get; set; }
   public Guid? ModifiedBy { get; set; }
   /// <summary>
   /// A decimal order, so a folder can sit between two others without renumbering.
   /// </summary>
   public decimal FolderOrder { get; set; }
}
