/*
 * Builds new analysis notebooks for an investigation, either blank or copied from a shared
 * template, and returns each with its dashboard in a CreateNotebookResult. The blank path works on
 * in-memory objects and turns any exception into a failed result that carries the message. The
 * template path copies rows in the database and then loads the copy. When the template cannot be
 * found, it returns an unsuccessful result with no message.
 */
using System;
using System.Linq;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Blocks;
using valdetor.Engine.Helpers;

namespace valdetor.SolutionIO.Templates
{
	public class TemplateFactory
	{
		/// <summary>
		/// The dashboard's name and its ID both equal the new notebook's ID, the same pairing
		/// ProjectIO uses to tell notebook dashboards apart. Here the dashboard is only constructed
		/// and returned.
		/// </summary>
		public static CreateNotebookResult CreateNewBlankAnalysis(ValdetorInvestigation investigation, string analysisName, string analysisDescription, Guid? userId, string userDisplayName)
		{
			try
			{
				// add it to the end of the list

				decimal order = SuperListOrdering.AddLast(investigation.NotebookList.Select(x => x.NotebookOrder));  // sets the order to the end of the list

				// create notebook and dashboards

				ValdetorNotebook notebook = investigation.AddNotebook(analysisName);
				notebook.NotebookOrder = order;
				notebook.Description = analysisDescription;
				notebook.CreatedByUserId = userId;
				notebook.CreatedByUserDisplayName = userDisplayName;

				ValdetorDashboard dashboard = new ValdetorDashboard($"{notebook.NotebookId}")
				{
					CreatedByUserDisplayName = userDisplayName,
					CreatedByUserId = userId,
					DashboardId = notebook.NotebookId
				};

				return new CreateNotebookResult(true)
				{
					Notebook = notebook,
					Dashboard = dashboard
				};
			}
			catch(Exception exception)
			{
				Serilog.Log.Error(exception, "TemplateFactory.CreateNewBlankAnalysis");
				return new CreateNotebookResult(false)
				{
					Message = exception.Message
				};
			}
		}

		/// <summary>
		/// Looks up the Templates investigation of the generic tenant and its Process Overview
		/// notebook; if either is missing, the result stays unsuccessful. Exceptions are not caught
		/// here, unlike in CreateNewBlankAnalysis.
		/// </summary>
		public static CreateNotebookResult  CreateAnalysisFromTemplate(ValdetorDatabase database, ValdetorInvestigation investigation,  Guid currentProjectId, Guid currentUserId)
		{
			CreateNotebookResult result = new CreateNotebookResult(false);

			var genericTemplates = database.Investigations.FindByTenantName("generic", "Templates");
			if (genericTemplates != null)
			{
				var notebookIO = new NotebookIO(currentProjectId, database);
				var dashboardIO = new DashboardIO(database);

				var processOverview = database.Notebooks.Find(genericTemplates.InvestigationId, "Process Overview");
				if (processOverview != null)
				{
					var map = new DatabaseRepository.Implementation.Repositories.GuidMapList();
					// The map starts empty for this copy. The returned notebook ID also keys the
					// copied dashboard, which is why LoadDashboard is called with it.
					var newNotebookId = notebookIO.DirectDatabaseCopyNotebook(processOverview, investigation.InvestigationId, currentUserId, currentProjectId, map);

					result.Notebook = notebookIO.LoadNotebook(newNotebookId, investigation.OutputBlock, investigation);
					result.Dashboard = dashboardIO.LoadDashboard(currentProjectId, newNotebookId);
					result.Success = true;
				}
			}

			return result;
		}
	}
}
