/*
 * Holds the analyses, dashboards and datasets chosen for an automated action as three lists of
 * ActionsData rows, and turns them back into ActionEntityDto records for saving. OnInitialized
 * fills the lists from the action's saved entities. It resolves notebooks and dashboards in the
 * current project and datasets in the database service, and drops any entity it cannot find. The
 * dialog handlers then add rows and the remove methods delete them, each calling StateHasChanged
 * to re-render. GetData reads the same lists, so only entities that resolved on load or were added
 * since are returned. Mapping a saved notebook and selecting a new one both put an unexecuted
 * notebook on ExecutionQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Engine.Blocks;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.Actions.Components;

public partial class ActionsDataComponent : BaseActionComponent
{
    [Inject]
    public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }
    /// <summary>
    /// Null until OnInitialized runs PopulateEntities; the add and remove methods use
    /// null-conditional access, so before that they leave the lists untouched.
    /// </summary>
    public List<ActionsData> AnalysisData { get; private set; }

    public List<ActionsData> DashboardData { get; private set; }

    public List<ActionsData> DatasetData { get; private set; }

    public bool AddAnalysisDialogVisible { get; private set; }

    public bool AddDashboardDialogVisible { get; private set; }

    public bool AddDatasetDilaogVisible { get; private set; }

    /// <summary>
    /// Public and settable from the markup; while true, OpenAnalysisDialog returns early and
    /// GetData swaps the listed analyses for one project-wide entity.
    /// </summary>
    public bool ExecuteAllNotebooksInProject { get; set; }

    protected override void OnInitialized()
    {
        // The panel starts in "run every analysis" mode only when a saved ProjectAllNotebooks entity
        // exists; an action without entities starts unchecked.
        ExecuteAllNotebooksInProject = Action?.ActionEntities?.Any(e => e.EntityType == $"{EActionEntityType.ProjectAllNotebooks}") ?? false;

        // A null entity array is accepted and leaves all three lists empty.
        PopulateEntities(Action?.ActionEntities);
    }

    private void PopulateEntities(ActionEntityDto[] actionEntities)
    {
        // The lists are replaced rather than cleared, so each call rebuilds them from the given
        // entities alone and drops rows added through the dialogs.
        AnalysisData = new List<ActionsData>();
        DatasetData = new List<ActionsData>();
        DashboardData = new List<ActionsData>();

        if (actionEntities != null)
        {
            foreach (var actionEntity in actionEntities)
            {
                // Skip ExecuteAll entities for individual display
                if (actionEntity.EntityType == $"{EActionEntityType.ProjectAllNotebooks}")
                    continue;

                // Types are matched by comparing EntityType with the enum member's name as a
                // string; an entity whose type matches none of the three names is ignored.
                if (actionEntity.EntityType == $"{EActionEntityType.Analysis}")
                {
                    // A null result means the notebook was not found in the current project, so
                    // the entity gets no row and will not appear in GetData when the action is
                    // saved again.
                    var data = MapEntityToAnalysis(actionEntity);
                    if (data != null)
                        AnalysisData.Add(data);
                }
                if (actionEntity.EntityType == $"{EActionEntityType.Dataset}")
                {
                    var data = MapEntityToDataset(actionEntity);
                    if (data != null)
                        DatasetData.Add(data);
                }
                if (actionEntity.EntityType == $"{EActionEntityType.Dashboard}")
                {
                    var data = MapEntityToDashboard(actionEntity);
                    if (data != null)
                        DashboardData.Add(data);
                }
            }
        }
    }

    private void RemoveAnalysisEntity(ActionsData data)
    {
        // Removes the row passed in from the list; GetData then omits it.
        AnalysisData?.Remove(data);
        StateHasChanged();
    }

    private void RemoveDashboardEntity(ActionsData data)
    {
        DashboardData?.Remove(data);
        StateHasChanged();
    }

    private void RemoveDatasetEntity(ActionsData data)
    {
        DatasetData?.Remove(data);
        StateHasChanged();
    }

    private ActionsData MapEntityToDashboard(ActionEntityDto entity)
    {
        var project = ApplicationState?.GetCurrentProject();
        if (project != null)
        {
            var dashboard = project.FindDashboardById(entity.EntityId);
            if (dashboard != null)
            {
                // Id keeps the saved ActionEntityId so GetData sends the same id back for existing
                // entities, while rows added from dialogs carry no Id.
                return new ActionsData()
                {
                    Id = entity.ActionEntityId,
                    DashboardId = dashboard.DashboardId,
                    DashboardName = dashboard.Name,
                    Dashboard = dashboard,
                };
            }
        }
        return null;
    }

    private ActionsData MapEntityToDataset(ActionEntityDto entity)
    {
        // Datasets are looked up in the database service rather than the project; a null anywhere
        // along the chain gives null, and the entity is dropped.
        var dataset = DbService?.Database?.Datasets?.FindById(entity.EntityId);
        if (dataset != null)
        {
            return new ActionsData()
            {
                DatasetId = dataset.DatasetId,
                DatasetName = dataset.DatasetName,
                Id = entity.ActionEntityId,
                Dataset = dataset
            };
        }
        return null;
    }

    private ActionsData MapEntityToAnalysis(ActionEntityDto entity)
    {
        var project = ApplicationState?.GetCurrentProject();
        if (project != null)
        {
            var notebook = project.FindNotebookById(entity.EntityId);
            if (notebook != null)
            {
                // Loading an action queues each saved notebook that has not run yet, so mapping
                // has this side effect beyond building the row.
                if (!notebook.IsExecuted)
                {
                    ExecutionQueue.Instance.AddToQueue(notebook);
                }

                return new ActionsData()
                {
                    Id = entity.ActionEntityId,
                    AnalysisId = notebook.NotebookId,
                    AnalysisName = notebook.Name,
                    InvestigationName = notebook.Investigation.Name,
                    Notebook = notebook
                };
            }
        }
        return null;
    }

    private void OpenAnalysisDialog()
    {
        // Prevent opening dialog when ExecuteAllNotebooksInProject is checked
        if (ExecuteAllNotebooksInProject)
            return;

        AddAnalysisDialogVisible = true;
        StateHasChanged();
    }

    private void OpenDashboardDialog()
    {
        AddDashboardDialogVisible = true;
        StateHasChanged();
    }

    private void OpenDatasetDialog()
    {
        AddDatasetDilaogVisible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Each notebook is checked against the list after earlier ones in the same call were added.
    /// For example, with A already listed, the selection [A, B, B] adds B once.
    /// </summary>
    private void HandleNotebooksSelected(List<ValdetorNotebook> notebooks)
    {
        foreach (var notebook in notebooks)
        {
            // Only add if not already in the list
            if (!(AnalysisData?.Any(x => x.AnalysisId == notebook.NotebookId) ?? false))
            {
                if (!notebook.IsExecuted)
                {
                    ExecutionQueue.Instance.AddToQueue(notebook);
                }

                // The new row has no Id, so GetData sends Guid.Empty as its ActionEntityId.
                AnalysisData?.Add(new ActionsData()
                {
                    AnalysisId = notebook.NotebookId,
                    Notebook = notebook,
                    InvestigationName = notebook.Investigation.Name,
                    AnalysisName = notebook.Name,
                    CreatedBy = ApplicationState.GetCurrentUserDisplayName()
                });
            }
        }
        StateHasChanged();
    }

    private void HandleDashboardsSelected(List<ValdetorDashboard> dashboards)
    {
        foreach (var dashboard in dashboards)
        {
            // Only add if not already in the list
            if (!(DashboardData?.Any(x => x.DashboardId == dashboard.DashboardId) ?? false))
            {
                // The name comes from GenerateDashboardName, whereas dashboards loaded in
                // MapEntityToDashboard use dashboard.Name directly.
                DashboardData?.Add(new ActionsData()
                {
                    Dashboard = dashboard,
                    DashboardId = dashboard.DashboardId,
                    DashboardName = GenerateDashboardName(dashboard),
                    CreatedBy = ApplicationState.GetCurrentUserDisplayName()
                });
            }
        }
        StateHasChanged();
    }

    private void HandleDatasetsSelected(List<TblDataset> datasets)
    {
        foreach (var dataset in datasets)
        {
            // Only add if not already in the list
            if (!(DatasetData?.Any(x => x.DatasetId == dataset.DatasetId) ?? false))
            {
                DatasetData?.Add(new ActionsData()
                {
                    Dataset = dataset,
                    DatasetId = dataset.DatasetId,
                    DatasetName = dataset.DatasetName,
                    CreatedBy = ApplicationState.GetCurrentUserDisplayName()
                });
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// For a notebook dashboard, the dashboard id is looked up as a notebook id in the current
    /// project and that notebook's name is shown, or "" if it has none. Otherwise, or when no
    /// notebook matches, the dashboard's own name is used.
    /// </summary>
    private string GenerateDashboardName(ValdetorDashboard dashboard)
    {
        var project = ApplicationState?.GetCurrentProject();
        if (dashboard.IsNotebookDashboard)
        {
            var notebook = project.FindNotebookById(dashboard.DashboardId);
            if (notebook != null)
                return notebook.Name ?? "";
        }
        return dashboard.Name;
    }

    /// <summary>
    /// Rows whose Notebook is null are skipped, so the count can be lower than AnalysisData's. This
    /// getter ignores ExecuteAllNotebooksInProject, unlike GetData.
    /// </summary>
    public List<ValdetorNotebook> GetSelectedNotebooks()
    {
        var notebooks = new List<ValdetorNotebook>();
        if (AnalysisData != null)
        {
            foreach (var notebook in AnalysisData.Select(x => x.Notebook))
            {
                if (notebook != null)
                    notebooks.Add(notebook);
            }
        }
        return notebooks;
    }

    public List<ValdetorDashboard> GetSelectedDashboards()
    {
        var dashboards = new List<ValdetorDashboard>();
        if (DashboardData != null)
        {
            // The null check above already guards DashboardData; rows with a null Dashboard are
            // skipped.
            foreach (var dashboard in DashboardData?.Select(x => x.Dashboard))
            {
                if (dashboard != null)
                    dashboards.Add(dashboard);
            }
        }
        return dashboards;
    }

    public List<TblDataset> GetSelectedDatasets()
    {
        var datasets = new List<TblDataset>();
        if (DatasetData != null)
        {
            // Only rows that carry a TblDataset object are returned.
            foreach (var dataset in DatasetData?.Select(x => x.Dataset))
            {
                if (dataset != null)
                    datasets.Add(dataset);
            }
        }
        return datasets;
    }

    /// <summary>
    /// When ExecuteAllNotebooksInProject is set, one ProjectAllNotebooks entity takes the place of the
    /// listed analyses, which are not returned even though they stay in the list on screen; listed
    /// dashboards and datasets are returned either way.
    /// </summary>
    public List<ActionEntityDto> GetData()
    {
        // Entities are added in a fixed order: the analysis entries or the project-wide entry,
        // then dashboards, then datasets.
        var actionEntities = new List<ActionEntityDto>();

        if (ExecuteAllNotebooksInProject)
        {
            // Send ExecuteAll entity instead of individual notebooks
            var projectId = ApplicationState?.GetCurrentProjectId() ?? Guid.Empty;
            actionEntities.Add(new ActionEntityDto()
            {
                ActionEntityId = Guid.NewGuid(),
                EntityId = projectId,
                EntityType = $"{EActionEntityType.ProjectAllNotebooks}"
            });
        }
        else if (AnalysisData != null)
        {
            foreach (var analysisData in AnalysisData)
            {
                actionEntities.Add(new ActionEntityDto()
                {
                    ActionEntityId = analysisData.Id ?? Guid.Empty,
                    EntityId = analysisData.AnalysisId,
                    EntityType = $"{EActionEntityType.Analysis}"
                });
            }
        }
        if (DashboardData != null)
        {
            foreach (var dashboardData in DashboardData)
            {
                // Dashboards are returned whether or not ExecuteAllNotebooksInProject is set.
                actionEntities.Add(new ActionEntityDto()
                {
                    ActionEntityId = dashboardData.Id ?? Guid.Empty,
                    EntityId = dashboardData.DashboardId,
                    EntityType = $"{EActionEntityType.Dashboard}"
                });
            }
        }
        if (DatasetData != null)
        {
            foreach (var datasetData in DatasetData)
            {
                // DatasetId is sent as the EntityId, which matches the FindById lookup in
                // MapEntityToDataset.
                actionEntities.Add(new ActionEntityDto()
                {
                    ActionEntityId = datasetData.Id ?? Guid.Empty,
                    EntityId = datasetData.DatasetId,
                    EntityType = $"{EActionEntityType.Dataset}"
                });
            }
        }
        return actionEntities;
    }
}
