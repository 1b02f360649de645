/*
 * Loads a stored project from the database into an in-memory ValdetorProject and repairs stored
 * data along the way. LoadProjectAsync first renumbers duplicate investigation orders and creates
 * missing base knowledge investigations for enriched datasets, so the investigation query that
 * follows sees the repaired rows. It then loads each investigation and keeps any that throw in a
 * failure list, recovers or creates missing notebook dashboards, loads the remaining non-notebook
 * dashboards and adds the enrichments. The two repair helpers log and swallow their own errors. A
 * missing project or a dashboard that fails to load ends the load with an exception, while an
 * unrecoverable notebook dashboard becomes a failure entry.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Project;
using valdetor.Shared.Exceptions;
using valdetor.SuperLogging;
using jalleTia;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.Model.Super;

namespace valdetor.SolutionIO
{
	public class ProjectIO
	{
		/// <summary>
		/// Every IO helper created during a load receives this same instance.
		/// </summary>
		public ValdetorDatabase Database { get; set; }

		public ProjectIO(ValdetorDatabase database)
		{
			Database = database;
		}

		/// <summary>
		/// Returns the project together with the investigations that threw while loading, so one
		/// bad investigation does not stop the load. userId is only needed to create repaired rows.
		/// When it is null, base knowledge creation is attempted with null, and a notebook without
		/// a dashboard cannot be fixed, so its investigation is reported as failed.
		/// progressReporter may be null; detail progress is reported for each investigation and
		/// each regular dashboard, e.g. 2 of 5.
		/// </summary>
		public async Task<ProjectLoadResult> LoadProjectAsync(Guid? userId, string roleName, Guid projectId, bool execute = true, IProgressReporter? progressReporter = null)
		{
			Log.Debug("ProjectIO.LoadProject : Start");

			Stopwatch stopwatch = Stopwatch.StartNew();

			TblTenant tblTenant = Database.Tenants.GetTenantFromProjectId(projectId);
			// Checked before the project lookup because the project object is constructed with the
			// tenant's name.
			ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));
			Log.Debug($"Finished valdetorDatabase.Tenants.GetTenantByName - {stopwatch.ElapsedMilliseconds} ms");

			TblProject tblProject = Database.Projects.GetById(projectId);
			Log.Debug($"Finished valdetorDatabase.Projects.GetOrCreateProject - {stopwatch.ElapsedMilliseconds} ms");

			// A null result from GetById means the project does not exist, and the load stops with
			// an exception before anything is repaired.
			if (tblProject == null)
			{
				throw new Exception("Cannot find or create project");
			}

			// Validate and fix investigation orders before loading
			ValidateAndFixInvestigationOrders(projectId);

			// Only identity, name, tenant and thumbnail come from the project row; investigations,
			// dashboards and enrichments are added further down.
			ValdetorProject project = new ValdetorProject(tblTenant.Name)
			{
				ProjectId = tblProject.ProjectId,
				ProjectName = tblProject.Name,
				TenantId = tblProject.TenantId,
				ThumbnailImage = tblProject.Thumbnail
			};

			// Both helpers are bound to this project's ID and are reused for every investigation
			// and dashboard below.
			InvestigationIO investigatioIO = new InvestigationIO(project.ProjectId, Database);
			DashboardIO dashboardIO = new DashboardIO(project.ProjectId, Database);

			// Ensure base knowledge investigations exist for all enriched datasets
			Log.Information($"[PROJECT LOAD] Ensuring base knowledge investigations exist for project {projectId}");
			// Runs before the investigation query, so any base knowledge investigation it creates
			// is included in tblInvestigations and loaded in this same pass.
			EnsureBaseKnowledgeInvestigationsForEnrichedDatasets(project.ProjectId, userId);
			Log.Information($"[PROJECT LOAD] Finished ensuring base knowledge investigations - {stopwatch.ElapsedMilliseconds} ms");

			// Read after the order repair, so the loaded investigations carry the renumbered
			// orders.
			var tblInvestigations = await Database.Investigations.GetInvestigationsForProjectAsync(project.ProjectId, true);
			Log.Debug($"Finished valdetorDatabase.Investigations.GetAllInvestigationsByLastModifiedDate - {stopwatch.ElapsedMilliseconds} ms");

			Log.Information($"[PROJECT LOAD] Found {tblInvestigations.Length} investigations to load for project {projectId} ('{tblProject.Name}')");

			// Gets one entry for each investigation that throws while loading or while repairing
			// its notebook dashboards, with ErrorType LoadError and the name Unknown when the
			// row's name is null.
			var failedInvestigations = new System.Collections.Generic.List<FailedInvestigation>();
			int investigationIndex = 0;
			foreach (var investigation in tblInvestigations)
			{
				// Incremented first so progress and log positions are 1-based: the first of 4
				// investigations reports 1/4.
				investigationIndex++;
				progressReporter?.ReportDetailProgress("Loading investigations", investigationIndex, tblInvestigations.Length);
				Log.Information($"[PROJECT LOAD] Loading investigation {investigationIndex}/{tblInvestigations.Length}: '{investigation.InvestigationName}' (ID: {investigation.InvestigationId}, IsBaseKnowledge: {investigation.IsBaseKnowledge})");
				Stopwatch investigationStopwatch = Stopwatch.StartNew();

				try
				{
					ValdetorInvestigation valdetorInvestigation = investigatioIO.LoadInvestigation(project.ProjectId, investigation, (SuperLog?)null);
					project.AddInvestigation(valdetorInvestigation);

					Log.Information($"[PROJECT LOAD] Successfully loaded investigation '{investigation.InvestigationName}' in {investigationStopwatch.ElapsedMilliseconds}ms ({investigationIndex}/{tblInvestigations.Length} complete, {tblInvestigations.Length - investigationIndex} remaining)");

					if (investigation.IsBaseKnowledge)
					{
						Log.Information($"Loaded base knowledge investigation '{investigation.InvestigationName}' into project (DatasetId: {investigation.DatasetId}, InvestigationId: {investigation.InvestigationId})");
					}

					// Runs inside the try, so a notebook whose dashboard cannot be recovered turns
					// the whole investigation into a failure entry.
					FixBadOldNotebookDashboards(userId, project, dashboardIO, valdetorInvestigation);
				}
				catch (Exception exception)
				{
					Log.Error(exception, $"[PROJECT LOAD] FAILED to load investigation {investigationIndex}/{tblInvestigations.Length}: '{investigation.InvestigationName}' (ID: {investigation.InvestigationId}) after {investigationStopwatch.ElapsedMilliseconds}ms. Project will continue loading without this investigation. Error: {exception.Message}");
					failedInvestigations.Add(new FailedInvestigation
					{
						InvestigationId = investigation.InvestigationId,
						InvestigationName = investigation.InvestigationName ?? "Unknown",
						ErrorMessage = exception.Message,
						ErrorType = "LoadError",
						DateCreated = investigation.DateCreated,
						CreatedByUserName = investigation.CreatedByNavigation?.DisplayName
					});
				}
			}

			Log.Information($"[PROJECT LOAD] Finished loading all {tblInvestigations.Length} investigations ({tblInvestigations.Length - failedInvestigations.Count} successful, {failedInvestigations.Count} failed)");

			// Load all dashboards and filter out notebook dashboards
			TblDashboard[] allDashboards = await Database.Dashboards.GetAllDashboardsAsync(project.ProjectId);
			Log.Debug($"Finished valdetorDatabase.Dashboards.GetAllDashboards - {stopwatch.ElapsedMilliseconds} ms");

			Log.Information($"[PROJECT LOAD] Loading {allDashboards.Length} dashboards for project {projectId}");

			// Notebook dashboards will be automatically loaded when their investigations are loaded
			// So we only need to load regular dashboards here
			var notebookDashboards = allDashboards.Where(x => Guid.TryParse(x.Name, out Guid notebookGuid)).ToArray();
			// Every dashboard whose name does not parse as a GUID lands here. For example, names
			// 'Sales' and a notebook ID string split into one regular and one notebook dashboard.
			var regularDashboards = allDashboards.Except(notebookDashboards).ToArray();

			int dashboardIndex = 0;
			// Unlike the investigation loop, this loop has no try, so a dashboard that fails to
			// load aborts the whole project load.
			foreach (TblDashboard dashboard in regularDashboards)
			{
				dashboardIndex++;
				progressReporter?.ReportDetailProgress("Loading dashboards", dashboardIndex, regularDashboards.Length);
				ValdetorDashboard valdetorDashboard = dashboardIO.LoadDashboard(project.ProjectId, dashboard);
				project.AddDashboard(valdetorDashboard);
			}
			// Cleared once after the dashboards; the enrichment load below reports no detail
			// progress.
			progressReporter?.ClearDetailProgress();

			Log.Information($"[PROJECT LOAD] Finished loading {regularDashboards.Length} dashboards (skipped {notebookDashboards.Length} notebook dashboards)");

			Log.Debug($"Finished UpdateExecutionQueue - {stopwatch.ElapsedMilliseconds} ms");

			// Load all Pipeline Enrichments
			DatasetPipelineIO pipelineIO = new DatasetPipelineIO(Database);

			// Awaited in full before any enrichment is added, so the project receives them after
			// its investigations and dashboards.
			ValdetorEnrichment[] enrichments = await pipelineIO.LoadProjectEnrichmentsAsync(tblProject.ProjectId);
			
			Log.Debug($"Finished pipelineIO.LoadTenantEnrichments - {stopwatch.ElapsedMilliseconds} ms");

			foreach (ValdetorEnrichment enrichment in enrichments)
			{
				project.AddEnrichment(enrichment);
			}

			// Log base knowledge investigation statistics
			var baseKnowledgeInDb = tblInvestigations.Where(i => i.IsBaseKnowledge).ToList();
			// Counts the loaded investigations whose matching database row is base knowledge,
			// scanning tblInvestigations once for each loaded investigation. With 3 base knowledge
			// rows and one of them failing, this gives 2 against 3, and the warning below fires.
			var baseKnowledgeLoaded = project.Investigations.Count(i =>
				tblInvestigations.FirstOrDefault(t => t.InvestigationId == i.InvestigationId)?.IsBaseKnowledge == true);
			
			Log.Information($"[PROJECT LOAD] COMPLETE for project '{project.ProjectName}' (ID: {project.ProjectId}) in {stopwatch.ElapsedMilliseconds}ms");
			Log.Information($"[PROJECT LOAD] Summary - Investigations: {project.Investigations.Count()} loaded (Base knowledge in DB: {baseKnowledgeInDb.Count}, Base knowledge loaded: {baseKnowledgeLoaded}), Dashboards: {regularDashboards.Length}, Enrichments: {enrichments.Length}, Failed: {failedInvestigations.Count}");

			if (baseKnowledgeInDb.Count != baseKnowledgeLoaded)
			{
				Log.Warning($"MISMATCH: {baseKnowledgeInDb.Count} base knowledge investigation(s) in database but only {baseKnowledgeLoaded} loaded into project!");
			}
			
			return new ProjectLoadResult
			{
				Project = project,
				FailedInvestigations = failedInvestigations
			};
		}

		/// <summary>
		/// Walks the notebooks of a freshly loaded investigation and gives each one that lacks a
		/// dashboard a recovered or newly created dashboard row, which is then loaded. With no user
		/// ID no recovery is attempted at all, so any notebook without a dashboard throws a
		/// ValdetorException, and LoadProjectAsync records it as a failed investigation.
		/// </summary>
		private void FixBadOldNotebookDashboards(Guid? userId, 
			ValdetorProject project, 
			DashboardIO dashboardIO, 
			ValdetorInvestigation valdetorInvestigation)
		{
			foreach (var notebook in valdetorInvestigation.NotebookList)
			{
				if (notebook.NotebookDashboard == null)
				{
					TblDashboard? dashboard = null;

					if (userId.HasValue)
					{
						dashboard = FixBadOldNotebookDashboards(project, notebook, userId.Value);
					}

					if (dashboard == null)
					{
						throw new ValdetorException($"Notebook dashboard {notebook.NotebookId} not found and couldn't be fixed");
					}

					notebook.NotebookDashboard = dashboardIO.LoadDashboard(project.ProjectId, dashboard);
				}
			}
		}

		/// <summary>
		/// this method fixes issues where the dashboard is not associated with a notebook because of data loss or other issues.
		/// </summary>
		/// <param name="project"></param>
		/// <param name="notebook"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		private TblDashboard FixBadOldNotebookDashboards(ValdetorProject project, ValdetorNotebook notebook, Guid userId)
		{
			// if this dashboard exists on a different project we just move it to the correct project. 
			TblDashboard? existingDashboard = Database.Dashboards.FindByName(notebook.NotebookId.ToString());
			// The lookup is by name alone and crosses projects, relying on notebook dashboards
			// being named by their notebook ID. A match is reassigned to this project instead of a
			// second dashboard being created.
			if (existingDashboard != null)
			{
				var dashboardResult = Database.Dashboards.MoveToProject(existingDashboard.DashboardId, project.ProjectId);
				Log.Information($"Moved dashboard {dashboardResult.DashboardId} to project {project.ProjectId}");
				return dashboardResult;
			}

			// if we can't find the dashboard we create a new dashboard for the notebook. 
			TblDashboard dashboard = new TblDashboard()
			{
				DashboardId = Guid.NewGuid(),
				Name = notebook.NotebookId.ToString(),
				ProjectId = project.ProjectId,
				IsNotebookDashboard = true,
				CreatedBy = userId
			};

			// The new row follows the same naming convention, so later loads classify it as a
			// notebook dashboard and FindByName can locate it. The repository's returned row, not
			// the local object, goes back to the caller.
			var createdDashboardResult = Database.Dashboards.Add(dashboard);

			Log.Information($"Created new notebook dashboard {createdDashboardResult.DashboardId} for notebook {notebook.NotebookId}");
			return createdDashboardResult;
		}

		public MclConfiguration LoadProjectMcl(Guid projectId)
		{
			TblProject tblProject = Database.Projects.GetById(projectId);
			if (tblProject == null)
			{
				throw new Exception("Cannot find or create project");
			}

			MclConfiguration result = new MclConfiguration();

			return result;
		}


		/// <summary>
		/// Ensures base knowledge investigations exist for all enriched datasets in a project.
		/// Called during project loading to recover from cases where dataset enrichments
		/// were applied but the base knowledge investigation creation failed.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="userId">The user ID for creating investigations</param>
		private void EnsureBaseKnowledgeInvestigationsForEnrichedDatasets(Guid projectId, Guid? userId)
		{
			try
			{
				Log.Information($"Ensuring base knowledge investigations for enriched datasets in project {projectId}");

				// Get all enriched datasets for this project
				var allDatasets = Database.Datasets.GetAllDatasetsForProject(projectId);
				// Enriched datasets are recognized only by this exact Source text; any other
				// spelling or casing is skipped.
				var enrichedDatasets = allDatasets.Where(d => d.Source == "Enriched Dataset").ToList();

				Log.Information($"Found {enrichedDatasets.Count} enriched dataset(s) to check");

				if (enrichedDatasets.Count == 0)
				{
					return;
				}

				var investigationIO = new InvestigationIO(projectId, Database);

				foreach (var dataset in enrichedDatasets)
				{
					try
					{
						// Each dataset is tried on its own, so a failing dataset is logged and the
						// remaining ones are still processed.
						investigationIO.EnsureBaseKnowledgeInvestigation(projectId, dataset.DatasetId, dataset.DatasetName, userId);
					}
					catch (Exception ex)
					{
						Log.Error(ex, $"Failed to ensure base knowledge investigation for dataset '{dataset.DatasetName}' ({dataset.DatasetId})");
						// Continue with other datasets
					}
				}

				Log.Information("Finished ensuring base knowledge investigations");
			}
			catch (Exception ex)
			{
				// Catches failures of the dataset query or of creating the helper, which the
				// per-dataset catch does not cover.
				Log.Error(ex, $"Error in EnsureBaseKnowledgeInvestigationsForEnrichedDatasets for project {projectId}");
				// Don't fail project loading if this fails
			}
		}

		/// <summary>
		/// Validates and fixes investigation order in a project.
		/// Reassigns sequential orders when duplicate orders are found.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		private void ValidateAndFixInvestigationOrders(Guid projectId)
		{
			try
			{
				Log.Debug($"Validating investigation orders for project {projectId}");

				// Sorted by creation time and then by modification time; this order decides the
				// new numbering when duplicates exist.
				var investigations = Database.Investigations.GetAllInvestigations(projectId)
					.OrderBy(i => i.DateCreated)
					.ThenBy(i => i.DateModified)
					.ToList();

				if (investigations.Count == 0)
				{
					Log.Debug($"No investigations found for project {projectId}");
					return;
				}

				// Check for duplicate orders
				var orderGroups = investigations
					.GroupBy(i => i.InvestigationOrder)
					.Where(g => g.Count() > 1)
					.ToList();

				// Only duplicates trigger a rewrite. Gaps without repeats, such as 0, 2, 5, are
				// left unchanged.
				if (orderGroups.Count == 0)
				{
					Log.Debug($"All investigation orders are valid for project {projectId} ({investigations.Count} investigations)");
					return;
				}

				// Found duplicates - needs fixing
				Log.Warning($"Found {orderGroups.Count} duplicate investigation order(s) in project {projectId}. Fixing...");

				foreach (var group in orderGroups)
				{
					var duplicateInvestigations = string.Join(", ", group.Select(i => $"'{i.InvestigationName}' (ID: {i.InvestigationId}, Order: {i.InvestigationOrder})"));
					Log.Warning($"Duplicate order {group.Key}: {duplicateInvestigations}");
				}

				// Assign clean orders: 0, 1, 2, 3...
				int newOrder = 0;
				int updateCount = 0;
				// Once any duplicate exists, every investigation is renumbered by its position in
				// the sorted list, not only the duplicated ones. Example: orders 0, 1, 1, 2 in
				// sorted order become 0, 1, 2, 3, and only the last two rows are updated.
				foreach (var investigation in investigations)
				{
					// Rows already at their target position are not written, so updateCount counts
					// only the rows that changed.
					if (investigation.InvestigationOrder != newOrder)
					{
						var oldOrder = investigation.InvestigationOrder;
						investigation.InvestigationOrder = newOrder;
						Database.Investigations.Update(investigation);
						updateCount++;
						Log.Debug($"Updated investigation '{investigation.InvestigationName}' order: {oldOrder} -> {newOrder}");
					}
					newOrder++;
				}

				Log.Information($"Fixed investigation orders for project {projectId}. Updated {updateCount} of {investigations.Count} investigations.");
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Error validating/fixing investigation orders for project {projectId}");
				// Continue with loading even if validation fails
			}
		}
	}
}
