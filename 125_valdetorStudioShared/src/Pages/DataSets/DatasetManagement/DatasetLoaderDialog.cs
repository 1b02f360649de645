/*
 * A Blazor component that hand-builds a dialog for one dataset, with a text area and two footer
 * buttons. The load button runs Load, which awaits LoadAsync: it finds the tenant for the
 * dataset's project, checks that the tenant has an AES key, loads the log through
 * DatasetReadHelper and writes either the case count or the reason it stopped into DebugText.
 * DebugText is the only state shared between loading and rendering. Both the dialog's close event
 * and the cancel button invoke OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
	public class DatasetLoaderDialog : ComponentBase
	{
		[Inject]
		public required Microsoft.Extensions.Localization.IStringLocalizer<Resources.SharedResources> L { get; set; }

		[Parameter]
		public TblDataset? Dataset { get; set; }

		[Parameter]
		public EventCallback OnClose { get; set; }

		/// <summary>
		/// Holds the case count, the name of the first failed check, or an exception message; when
		/// null the text area is empty.
		/// </summary>
		public string? DebugText { get; set; }

		private async Task LoadAsync()
		{
			var database = new ValdetorDatabase();
			// These checks run before any await, so the render Blazor does after the click handler
			// returns already shows their message without an explicit StateHasChanged.
			if (Dataset == null)
			{
				DebugText = "Dataset is null";
				return;
			}
			var tblTenant = database.Tenants.GetTenantFromProjectId(Dataset.ProjectId);
			if (tblTenant == null)
			{
				DebugText = "tblTenant is null";
				return;
			}
			if (tblTenant.AesEncryptionKey == null)
			{
				DebugText = "tblTenant.AesEncryptionKey is null";
				return;
			}
			// CaseView is assumed non-null by the ! operator; if it is null, the exception reaches
			// the catch in Load and its message is shown.
			var superLog = await DatasetReadHelper.LoadSuperLogAsync(tblTenant, Dataset);
			DebugText = $"Cases: {superLog.CaseView!.Rows.Count}";
			// By the time the await finishes, the automatic render after the click has already
			// happened, so this call is what shows the count.
			StateHasChanged();
		}

		private async void Load()
		{
			// The click handler returns before loading ends; any exception thrown inside
			// LoadAsync is caught here and shown in the text box.
			try
			{
				await LoadAsync();
			}
			catch (Exception ex)
			{
				DebugText = ex.Message;
				StateHasChanged();
			}
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "IsDialogShown", true);
			builder.AddComponentParameter(2, "Width", "90%");
			// Closing the dialog invokes OnClose with no argument, whereas the cancel button
			// passes true.
			builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
			builder.AddAttribute(4, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(5, "div");
				body.AddAttribute(6, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				body.OpenElement(7, "div");
				body.AddAttribute(8, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
				body.OpenElement(9, "div");
				body.AddAttribute(10, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
				body.OpenElement(11, "div");
				body.AddAttribute(12, "class", "tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary");
				body.AddContent(13, L["Dataset.DatasetInfo"].Value);
				body.AddContent(14, ": ");
				body.AddContent(15, Dataset?.DatasetName);
				body.CloseElement();
				body.OpenElement(17, "textarea");
				body.AddAttribute(18, "type", "text");
				body.AddAttribute(19, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
				body.AddAttribute(20, "rows", "12");
				// The text area's content is whatever DebugText held at the last render.
				body.AddContent(21, DebugText);
				body.CloseElement();
				body.CloseElement();
				body.CloseElement();
				body.CloseElement();
			}));
			builder.AddAttribute(22, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(23, "div");
				footer.AddAttribute(24, "class", "tw-flex tw-justify-end tw-space-x-4");

				footer.OpenComponent<SuperButton>(25);
				footer.AddComponentParameter(26, "ButtonType", ButtonType.Primary);
				footer.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync(true)));
				footer.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(29, L["Action.Cancel"].Value);
				}));
				footer.CloseComponent();

				footer.OpenComponent<SuperButton>(31);
				footer.AddComponentParameter(32, "ButtonType", ButtonType.Primary);
				// Load returns a void, so the callback treats it as a plain action and cannot
				// await the loading.
				footer.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
				footer.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
				{
					content.AddContent(35, L["Dataset.LoadDataset"].Value);
				}));
				footer.CloseComponent();

				footer.CloseElement();
			}));
			builder.CloseComponent();
		}
	}
}
