/*
 * Reads and writes supporting-file rows through an EF Core context that is held for the
 * repository's lifetime. Every method except SumBytesByTenantAsync catches any exception, logs it
 * with the class and method name, and returns an empty list, null or false. So a caller sees a
 * failed query the same way as an empty or missing result. The update, rename and delete methods
 * load a tracked row, change or remove it, then call SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories {
	public class SupportingFileRepository {
		protected readonly ValdetorContext Context;

		public SupportingFileRepository(ValdetorContext context) {
			Context = context;
		}

		/// <summary>
		/// Results are newest first, ordered by DateCreated descending.
		/// </summary>
		public async Task<List<TblSupportingFile>> ListByProjectAsync(Guid projectId) {
			try {
				return await Context.TblSupportingFiles
					.Where(tbl_supporting_file => tbl_supporting_file.ProjectId == projectId)
					.OrderByDescending(tbl_supporting_file => tbl_supporting_file.DateCreated)
					.ToListAsync();
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblSupportingFile>();
			}
		}

		/// <summary>
		/// Unlike the other methods, this one lets exceptions reach the caller.
		/// </summary>
		public async Task<long> SumBytesByTenantAsync(Guid tenantId) {
			var sum = await Context.TblSupportingFiles
				.Where(tbl_supporting_file => tbl_supporting_file.TenantId == tenantId)
				.SumAsync(tbl_supporting_file => (long?)tbl_supporting_file.ByteSize);
			// The cast to long? lets an empty set sum to null, and GetValueOrDefault turns that
			// into 0. For example, a tenant with no files gives 0.
			return sum.GetValueOrDefault();
		}

		/// <summary>
		/// A row is returned only when both ids match, so a file id from another project yields
		/// null, the same as a query error.
		/// </summary>
		public async Task<TblSupportingFile> GetAsync(Guid supportingFileId, Guid projectId) {
			try {
				return await Context.TblSupportingFiles
					.Where(tbl_supporting_file => tbl_supporting_file.SupportingFileId == supportingFileId
						&& tbl_supporting_file.ProjectId == projectId)
					.FirstOrDefaultAsync();
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return null;
			}
		}

		public async Task<List<TblSupportingFile>> ListAllAsync() {
			try {
				return await Context.TblSupportingFiles
					.ToListAsync();
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblSupportingFile>();
			}
		}

		/// <summary>
		/// This lookup uses the file id alone and does not check the project, unlike GetAsync,
		/// DeleteAsync and RenameAsync.
		/// </summary>
		public async Task<bool> UpdateStoragePathAsync(Guid supportingFileId, string storagePath) {
			try {
				var file = await Context.TblSupportingFiles
					.Where(tbl_supporting_file => tbl_supporting_file.SupportingFileId == supportingFileId)
					.FirstOrDefaultAsync();
				if (file == null) {
					return false;
				}
				// The row is tracked by the context, so setting the property is enough for
				// SaveChangesAsync to write it.
				file.StoragePath = storagePath;
				await Context.SaveChangesAsync();
				return true;
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		public async Task<TblSupportingFile> CreateAsync(TblSupportingFile supportingFile) {
			try {
				// An id or date the caller supplied is kept; only an empty Guid or a default
				// DateTime is filled in.
				if (supportingFile.SupportingFileId == Guid.Empty) {
					supportingFile.SupportingFileId = Guid.NewGuid();
				}
				if (supportingFile.DateCreated == default(DateTime)) {
					supportingFile.DateCreated = DateTime.UtcNow;
				}
				Context.TblSupportingFiles.Add(supportingFile);
				await Context.SaveChangesAsync();
				// The same instance is returned with any generated values; null means the insert
				// failed.
				return supportingFile;
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return null;
			}
		}

		public async Task<bool> DeleteAsync(Guid supportingFileId, Guid projectId) {
			try {
				var file = await Context.TblSupportingFiles
					.Where(tbl_supporting_file => tbl_supporting_file.SupportingFileId == supportingFileId
						&& tbl_supporting_file.ProjectId == projectId)
					.FirstOrDefaultAsync();
				if (file == null) {
					return false;
				}
				Context.TblSupportingFiles.Remove(file);
				await Context.SaveChangesAsync();
				return true;
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		public async Task<bool> RenameAsync(Guid supportingFileId, Guid projectId, string newFileName) {
			try {
				var file = await Context.TblSupportingFiles
					.Where(tbl_supporting_file => tbl_supporting_file.SupportingFileId == supportingFileId
						&& tbl_supporting_file.ProjectId == projectId)
					.FirstOrDefaultAsync();
				if (file == null) {
					return false;
				}
				file.FileName = newFileName;
				await Context.SaveChangesAsync();
				return true;
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		/// <summary>
		/// Returns a map of SupportingFileId -> likely current BPMN job name.
		/// </summary>
		public async Task<Dictionary<Guid, string>> GetUsedByJobNamesAsync(Guid projectId) {
			try {
				var query = from input in Context.TblBpmnAiInvestigationInputs
						where input.SupportingFileId != null
						join investigation in Context.TblBpmnAiInvestigations 
							on input.BpmnAiInvestigationId equals investigation.BpmnAiInvestigationId
						where investigation.ProjectId == projectId
						select new { 
							// Reading .Value cannot fail, because the earlier where clause drops
							// inputs with no supporting file.
							SupportingFileId = input.SupportingFileId.Value, 
							JobName = investigation.Name 
						};

				var rows = await query.ToListAsync();

				var map = new Dictionary<Guid, string>();
				foreach (var row in rows) {
					// Only the first row for each file id is kept. The query has no ordering, so
					// when a file feeds several investigations the chosen job name is not fixed.
					// For example, a file used by jobs A and B maps to whichever row comes back
					// first.
					if (!map.ContainsKey(row.SupportingFileId)) {
						map[row.SupportingFileId] = row.JobName;
					}
				}
				return map;
			} catch (Exception x) {
				Log.Error(x, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new Dictionary<Guid, string>();
			}
		}
	}
}
