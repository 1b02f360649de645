/*
 * Shows a modal dialog that serializes one enrichment block's title, description, operator name
 * and operator settings into a JSON string, displays it in a read-only text box and copies it to
 * the clipboard on request. The parent owns visibility through CopyDialogVisible and
 * CopyDialogVisibleChanged, and every close path goes through CloseCopyEnrichmentDialog, which
 * clears the string and reports false back. The string is built once after the first render and
 * then pushed into the input by a second render. If no block was passed in, the dialog closes
 * itself during initialization and shows an error instead.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
	public class CopyEnrichmentBlockDialog : ComponentBase
	{
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		private ILogger<CopyEnrichmentBlockDialog> Log { get; set; }

		[Inject]
		public required ClipboardService Clipboard { get; set; }

		[Parameter]
		public bool CopyDialogVisible { get; set; }

		[Parameter]
		public EnrichmentBlock BlockToCopy { get; set; }

		[Parameter]
		public EventCallback<bool> CopyDialogVisibleChanged { get; set; }

		/// <summary>
		/// Empty until GenerateEnrichmentBlockString fills it after the first render, and reset to
		/// empty on close; the input shows it and the Copy button writes exactly this text.
		/// </summary>
		public string EnrichmentString { get; set; } = string.Empty;

		protected override async Task OnInitializedAsync()
		{
			// Without a block there is nothing to serialize, so the dialog asks the parent to hide
			// it before the error message appears.
			if (BlockToCopy == null)
			{
				await CloseCopyEnrichmentDialog();
				MessageService.ShowError(L["Enrichment.BlockDoesNotExist"]);
			}
		}

		protected override void OnAfterRender(bool firstRender)
		{
			if (firstRender)
			{
				// Runs once, after the first render, so the first paint shows an empty box and the
				// JSON appears on the following render.
				GenerateEnrichmentBlockString();
			}
		}

		private async void GenerateEnrichmentBlockString()
		{
			try
			{
				if (BlockToCopy != null)
				{
					// The operator's settings are captured through its own SaveSettingsToString,
					// so the JSON holds that string as one property next to the operator name; a
					// null Operator would throw here and be handled by the catch below.
					var enrichmentCopy = new EnrichmentBlockCopy()
					{
						BlockTitle = BlockToCopy.Title,
						BlockDescription = BlockToCopy.Description,
						OperatorName = BlockToCopy.OperatorName,
						OperatorSettings = BlockToCopy.Operator.SaveSettingsToString()
					};

					EnrichmentString = JsonSerializer.Serialize<EnrichmentBlockCopy>(enrichmentCopy);

					// Yields once, then requests a re-render through InvokeAsync so the newly set
					// EnrichmentString reaches the input's value attribute.
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
			}
			catch (Exception ex)
			{
				// The log entry carries the class name and the current method, followed by the
				// exception.
				Log.LogError(ex, $"{this.GetType().Name}::{MethodInfo.GetCurrentMethod()}");
				MessageService.ShowError(L["Enrichment.ErrorGeneratingSettings"]);
			}
		}

		public async Task CopyStringToClipboard()
		{
			try
			{
				await Clipboard.WriteTextAsync(EnrichmentString);

				// The dialog closes and the toast appears only after the clipboard write returns;
				// if the write throws, the dialog stays open and only the error message is shown.
				await CloseCopyEnrichmentDialog();

				MessageService.ShowToast(new Super.Components.Toast.ToastMessage()
				{
					Content = L["Enrichment.LinkCopied"],
					Type = Super.Components.Toast.EToastType.success,
					Timeout = 3000
				});
			}
			catch
			{
				MessageService.ShowError(L["Enrichment.CannotWriteClipboard"]);
			}
		}

		public async Task CloseCopyEnrichmentDialog()
		{
			EnrichmentString = string.Empty;
			CopyDialogVisible = false;
			await CopyDialogVisibleChanged.InvokeAsync(CopyDialogVisible);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// When hidden the component renders nothing at all, so SuperDialog is created fresh
			// each time the parent sets visibility back to true.
			if (!CopyDialogVisible)
				return;

			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "IsDialogShown", CopyDialogVisible);
			builder.AddComponentParameter(2, "Width", "500px");
			// Closing from the dialog itself uses the same path as Cancel, so the string is
			// cleared and the parent notified in every case.
			builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, CloseCopyEnrichmentDialog));

			builder.AddAttribute(4, "Header", (RenderFragment)(header =>
			{
				header.OpenElement(5, "p");
				header.AddAttribute(6, "class", "tw-text-xl tw-font-semibold");
				header.AddContent(7, L["Enrichment.CopyBlockString"].Value);
				header.CloseElement();
			}));

			builder.AddAttribute(8, "Body", (RenderFragment)(body =>
			{
				body.OpenElement(9, "div");
				body.AddAttribute(10, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
				body.AddMarkupContent(11, "<div><i class=\"fas fa-link\"></i></div>\r\n                ");
				body.OpenElement(12, "input");
				body.AddAttribute(13, "type", "text");
				body.AddAttribute(14, "readonly");
				body.AddAttribute(15, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
				body.AddAttribute(16, "value", EnrichmentString);
				body.CloseElement();
				body.AddMarkupContent(17, "\r\n                <input type=\"hidden\" autofocus>");
				body.CloseElement();
			}));

			builder.AddAttribute(18, "Footer", (RenderFragment)(footer =>
			{
				footer.OpenElement(19, "div");
				footer.AddAttribute(20, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

				footer.OpenElement(21, "button");
				footer.AddAttribute(22, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
				footer.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyStringToClipboard));
				footer.AddContent(24, L["Action.Copy"].Value);
				footer.CloseElement();

				footer.OpenElement(26, "button");
				footer.AddAttribute(27, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
				footer.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCopyEnrichmentDialog));
				footer.AddContent(29, L["Action.Cancel"].Value);
				footer.CloseElement();

				footer.CloseElement();
			}));

			builder.CloseComponent();
		}
	}
}
