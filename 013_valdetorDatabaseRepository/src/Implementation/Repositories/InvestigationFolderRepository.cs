/*
 * Stores and retrieves investigation folders that belong to a project, and saves each write
 * immediately. CopyInvestigationFolder builds on the lookups: it reads the source folder, picks a
 * name not yet used in the target project and an order value after that project's existing
 * folders, then inserts the copy through Add.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class InvestigationFolderRepository : RepositoryPermissioned<TblInvestigationFolder>
	{
		public InvestigationFolderRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}
		public TblInvestigationFolder Add(TblInvestigationFolder investigationFolder)
		{
			Context.TblInvestigationFolders.Add(investigationFolder);
			Context.SaveChanges();
			return investigationFolder;
		}

		public List<TblInvestigationFolder> GetAllByProjectId(Guid projectId)
		{
			return Context.TblInvestigationFolders.Where(c => c.ProjectId == projectId).ToList();
		}

		public TblInvestigationFolder GetById(Guid investigationFolderId)
		{
			// Returns null when no folder has this id; Delete and CopyInvestigationFolder both
			// depend on that.
			return Context.TblInvestigationFolders.Where(c => c.InvestigationFolderId.Equals(investigationFolderId)).FirstOrDefault();
		}

		public TblInvestigationFolder GetByName(Guid projectId, string folderName)
		{
			return Context.TblInvestigationFolders.Where(c => c.ProjectId == projectId && c.FolderName == folderName).FirstOrDefault();
		}

		public void Update(TblInvestigationFolder folder)
		{
			Context.TblInvestigationFolders.Update(folder);
			Context.SaveChanges();
		}

		public void UpdateRange(List<TblInvestigationFolder> folders)
		{
			// Every folder in the list is marked for update and saved in one SaveChanges.
			Context.TblInvestigationFolders.UpdateRange(folders);
			Context.SaveChanges();
		}

		/// <summary>
		/// Delete investigation folder.
		/// </summary>
		/// <param name="folderId">target folder id</param>

		public void Delete(Guid folderId)
		{
			var investigationFolder = GetById(folderId);
			if (investigationFolder != null)
			{
				Context.TblInvestigationFolders.Remove(investigationFolder);
				Context.SaveChanges();
			}
		}

		internal TblInvestigationFolder CopyInvestigationFolder(Guid investigationFolderId, Guid? createdBy, Guid projectId)
		{
			var sourceFolder = GetById(investigationFolderId);
			// A missing source folder throws ArgumentNullException instead of producing a copy.
			ArgumentNullException.ThrowIfNull(sourceFolder, nameof(sourceFolder));

			// The name is made unique within the target project, which may differ from the source
			// folder's project.
			var folderName = CreateUniqueFolderName(sourceFolder.FolderName, projectId);
			var folderOrder = GenerateNewOrderAtEnd(projectId);

			// Only the name, description, project, order and creator are set; other fields of the
			// source are not carried over.
			var investigationFolder = new TblInvestigationFolder
			{
				InvestigationFolderId = Guid.NewGuid(),
				FolderName = folderName,
				FolderDescription = sourceFolder.FolderDescription,
				ProjectId = projectId,
				FolderOrder = folderOrder,
				CreatedBy = createdBy
			};

			Add(investigationFolder);

			return investigationFolder;
		}

		private string CreateUniqueFolderName(string name, Guid projectId)
		{
			var names = Context.TblInvestigationFolders
							   .Where(p => p.ProjectId == projectId)
							   .Select(p => p.FolderName);

			var newName = name;
			var i = 1;
			// Each check queries the project's folder names again, and the suffix is always added
			// to the original name. For example, if "Notes" and "Notes (1)" are taken, "Notes"
			// becomes "Notes (2)".
			while (names.Contains(newName))
			{
				newName = $"{name} ({i})";
				i++;
			}
			return newName;
		}

		private decimal GenerateNewOrderAtEnd(Guid projectId)
		{
			// Passes the project's current FolderOrder values to QueryHelper.GenerateNewOrderAtEnd
			// so the copy is placed after them.
			return QueryHelper.GenerateNewOrderAtEnd(Context.TblInvestigationFolders.Where(p => p.ProjectId == projectId)
																					.Select(p => p.FolderOrder));
		}
	}
}
