using valdetor.Shared.Components.Spinner;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Blazor.SimpleComponents.Uploader;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Components.Project;
using valdetor.Studio.Shared.Pages.Dataset;
using valdetor.Studio.Shared.Pages.Dataset.Wizard;
using valdetor.Studio.Shared.Pages.Welcome;
using Microsoft.Extensions.Logging;
using valdetor.AutomatedActions;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared;
using Serilog;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public partial class DatasetManagementComponent : ComponentBase, IDisposable
    {
    }
}
