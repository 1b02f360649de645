using valdetor.Shared.Components.Spinner;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Blazor.SimpleComponents.Uploader;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Admin.BaseKnowledgeEditor;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dataset.Dialog;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Components.Dialog.EditEnrichedColumn;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Components.Project;
using valdetor.Studio.Shared.Pages.Dataset;
using valdetor.Studio.Shared.Pages.Dataset.LogPreview;
using valdetor.Studio.Shared.Pages.Dataset.Wizard;
using valdetor.Studio.Shared.Pages.Welcome;
using Microsoft.Extensions.Logging;
using valdetor.AutomatedActions;
using valdetor.DatabaseRepository.Configurations;
using valdetor.DatabaseRepository.Logics;
using valdetor.DatabaseRepository.Models.Dataset;
using valdetor.Shared.Enums;
using valdetor.Studio.ApplicationState.Base;
using valdetor.Studio.ApplicationState.Datasets.Import;
using valdetor.Studio.ApplicationState.Datasets.Import.Commands;
using valdetor.Studio.DatasetPipelines.Monitor;
using valdetor.Studio.Shared;
using valdetor.Studio.Types.UploaderDownloader;
using valdetor.Studio.Types.Uploads;
using valdetor.Studio.Types.WebConfiguration;
using Serilog;
using LogPreviewDialog = valdetor.Studio.Shared.Pages.Dataset.LogPreview.LogPreviewDialog;
using SuperDivider = valdetor.Super.Components.Divider.SuperDivider;

using CSVColumnMapping = valdetor.Studio.Types.UploaderDownloader.ColumnMapping;
namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    [Authorize(Policy = "DatasetsManagePolicy")]
    [Route("/manage-datasets")]
    public partial class DatasetManagementComponent : ComponentBase, IDisposable
    {
    }
}
