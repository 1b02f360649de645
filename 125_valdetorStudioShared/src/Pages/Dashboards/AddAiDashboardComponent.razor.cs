using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
	/// <summary>
	/// Creates an AI dashboard (DashboardType.AIBuilder) in the current project from an uploaded zip,
	/// with the same checks as the API's AI dashboard upload: name of 1 to 100 characters, unique in
	/// the project, a zip of at most 25 MB that AiDashboardZipValidator accepts.
	/// </summary>
	public partial class AddAiDashboardComponent : ComponentBase
	{
		private const long MaxZipBytes = 25L * 1024 * 1024;

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ISessionBus SessionBus { get; set; }

		[Inject]
		public required DashboardService DashboardService { get; set; }

		[Inject]
		public required ValdetorDbService DbService { get; set; }

		[Parameter]
		public bool ShowDialog { get; set; }

		[Parameter]
		public EventCallback<bool> OnCloseDialog { get; set; }

		public string DashboardName { get; set; } = string.Empty;

		public string DashboardDescription { get; set; } = string.Empty;

		public string? ZipFileName { get; private set; }

		public bool Loading { get; private set; }

		private byte[]? ZipBytes { get; set; }

		private async Task HandleFileSelected(InputFileChangeEventArgs e)
		{
			try
			{
				using var buffer = new MemoryStream();
				await using var upload = e.File.OpenReadStream(MaxZipBytes);
				await upload.CopyToAsync(buffer);
				ZipBytes = buffer.ToArray();
				ZipFileName = e.File.Name;
			}
			catch (IOException)
			{
				ZipBytes = null;
				ZipFileName = null;
				MessageService.ShowWarning($"The zip is larger than the {MaxZipBytes / (1024 * 1024)} MB limit.");
			}
		}

		public async Task HandleFormSubmit()
		{
			if (string.IsNullOrWhiteSpace(DashboardName))
			{
				MessageService.ShowWarning("A dashboard name is required");
				return;
			}

			if (DashboardName.Length > 100)
			{
				MessageService.ShowWarning("Ensure name is less than 100 characters.");
				return;
			}

			if (ApplicationState.GetCurrentProjectDashboardsOrdered().Any(d => string.Equals(d.Name, DashboardName, StringComparison.OrdinalIgnoreCase)))
			{
				MessageService.ShowWarning($"Dashboard with name, \"{DashboardName}\" already exists");
				return;
			}

			if (ZipBytes == null)
			{
				MessageService.ShowWarning("Choose the dashboard's zip file");
				return;
			}

			var validation = AiDashboardZipValidator.Validate(ZipBytes);
			if (!validation.IsValid)
			{
				MessageService.ShowWarning(validation.Message ?? "The uploaded zip failed validation.");
				return;
			}

			Loading = true;
			var projectId = ApplicationState.GetCurrentProjectId();
			var result = DashboardService.CreateDashboard(projectId, DashboardName, DashboardDescription, null, false,
				ApplicationState.GetCurrentUserId(), (int)DashboardType.AIBuilder, ZipBytes);
			Loading = false;
			if (!result.IsSuccess || result.Dashboard == null)
			{
				MessageService.ShowWarning(result.ErrorMessage ?? "The dashboard could not be created.");
				return;
			}

			// The project in memory gets the new dashboard, so the dashboard list shows it at once.
			var cachedProject = ValdetorCache.GetProjectIfLoaded(projectId);
			cachedProject?.AddDashboard(new DashboardIO(projectId, DbService.Database).LoadDashboard(projectId, result.Dashboard.DashboardId));

			await OnCloseDialog.InvokeAsync(false);
			SessionBus.Publish(new UpdateExplorerSelectedEvent
			{
				Selected = result.Dashboard.DashboardId
			});
		}
	}
}
