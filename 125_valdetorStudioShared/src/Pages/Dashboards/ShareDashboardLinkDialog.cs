/*
 * Builds a shareable link to one dashboard and shows it in a dialog, where the user can copy it to
 * the clipboard or close it. On initialization a TinyUrlGenerator is created for the current user
 * and database, and a tenant-scoped tiny link is generated. Either checkbox re-runs GenerateLink,
 * which reads the current ReadOnly and DisableTimeout values to pick a dashboard-viewer link or a
 * tiny link. The parent controls visibility through the ShareLinkVisible two-way binding. The
 * render tree is written by hand, and nothing is drawn while the dialog is hidden.
 */
namespace valdetor.Studio.Shared.Pages.Dashboards;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using global::valdetor.Actions;
using global::valdetor.Blazor.SimpleComponents.Inputs;
using global::valdetor.DatabaseRepository;
using global::valdetor.Shared.Services;
using global::valdetor.Studio.Helpers.TinyUrl;
using global::valdetor.Studio.Shared.Resources;
using global::valdetor.Super.Components.Dialog;
using Super.Components.Toast;

public class ShareDashboardLinkDialog : ComponentBase
{
	[CascadingParameter]
	public required ValdetorApplicationState ApplicationState { get; set; }

	[Inject]
	public required IStringLocalizer<SharedResources> L { get; set; }

	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	public required ClipboardService Clipboard { get; set; }

	[Inject]
	public required NavigationManager Navigator { get; set; }

	[Inject]
	public required ValdetorDbService DbService { get; set; }

	[Inject]
	public required ActionLogScopedService ActionLogScoped { get; set; }

	[Inject]
	public required ILogger<ShareDashboardLinkDialog> Log { get; set; }

	[Parameter]
	public Guid DashboardId { get; set; }

	/// <summary>
	/// Null until a generation call completes; cleared again when the dialog closes.
	/// </summary>
	private string ShareLink { get; set; }

	[Parameter]
	public bool ShareLinkVisible { get; set; }

	[Parameter]
	public EventCallback<bool> ShareLinkVisibleChanged { get; set; }

	public bool ReadOnly { get; set; } = false;
	/// <summary>
	/// Assigned only in OnInitializedAsync; both generation methods throw ArgumentNullException if
	/// it was never set.
	/// </summary>
	public TinyUrlGenerator TinyLinkGenerator { get; private set; }

	public bool EnableTimeout { get; set; } = false;
	public int? TimeoutMinutes { get; set; } = null;
	/// <summary>
	/// Checked only by GenerateReadOnlyLink, where true removes the link's timeout.
	/// </summary>
	public bool DisableTimeout { get; private set; } = false;

	protected override async Task OnInitializedAsync()
	{
		// The dashboard name is looked up from application state and passes null when the
		// dashboard is not found; only the error outcome is recorded here.
		var actionItems = ActionLogScoped.StartLogAction("Share", $"{System.Reflection.MethodBase.GetCurrentMethod()}",
									"Dashboard", DashboardId,
									ApplicationState.GetProjectDashboardById(DashboardId)?.Name ?? null);
		try
		{
			// The generator must exist before GenerateDashboardShareLink runs, because that method
			// checks it for null.
			TinyLinkGenerator = new TinyUrlGenerator(ApplicationState.GetCurrentUserId(), DbService.Database);
			// GenerateDashboardShareLink catches and reports its own errors, so this catch mainly
			// covers building the generator.
			await GenerateDashboardShareLink();
		}
		catch (Exception exception)
		{
			Log.LogError(exception, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
			ActionLogScoped.OutcomeError(actionItems, exception);
			MessageService.ShowError("Error generating share link.");
		}
	}

	/// <summary>
	/// The standalone checkbox selects the link kind; DisableTimeout affects only the viewer link.
	/// </summary>
	private async Task GenerateLink()
	{
		if (ReadOnly)
		{
			await GenerateReadOnlyLink();
		}
		else
		{
			await GenerateDashboardShareLink();
		}
	}

	private async Task GenerateReadOnlyLink()
	{
		ArgumentNullException.ThrowIfNull(TinyLinkGenerator);

		// The cast truncates the application timeout's total minutes, so 90.5 minutes becomes 90.
		int? dashboardTimeoutMinutes = (int)ApplicationState.ApplicationTimeoutInterval.TotalMinutes;
		if (DisableTimeout)
			dashboardTimeoutMinutes = null;

		ShareLink = await TinyLinkGenerator.GenerateDashboardViewerLink(
			Navigator.BaseUri,
			DashboardId,
			timeoutMinutes: dashboardTimeoutMinutes
		);

		// Yields once, then asks the renderer to redraw so the text box shows the new link.
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	private async Task GenerateDashboardShareLink()
	{
		try
		{
			// The dashboard and tenant ids are encoded into the tiny link as string arguments.
			var args = new Dictionary<string, string>
			{
			{ "dashboardId", $"{DashboardId}" },
			{ "tenantId", $"{ApplicationState.GetCurrentTenantId()}" }
			};

			ArgumentNullException.ThrowIfNull(TinyLinkGenerator);
			ShareLink = await TinyLinkGenerator.GenerateTinyLinkAsync(Navigator.BaseUri, "dashboard", ETinyUrlSourceType.dashboard, args, true);
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex)
		{
			// The error is shown and swallowed, so it is neither rethrown nor logged through
			// OnInitializedAsync.
			MessageService.ShowError("Unable to generate link.",ex);
		}
	}

	/// <summary>
	/// The link is copied before the dialog closes, because closing sets ShareLink to null. A
	/// failure in either the copy or the close shows the clipboard error.
	/// </summary>
	private async Task CopyLinkToClipboard()
	{
		try
		{
			await Clipboard.WriteTextAsync(ShareLink);
			await CloseShareLinkDialog();
			MessageService.ShowToast(new ToastMessage { Content = "Link Copied!", Type = EToastType.Success, Timeout = 3000 });
		}
		catch
		{
			MessageService.ShowError("Cannot write text to clipboard");
		}
	}


	/// <summary>
	/// The local flag is set and also reported through the callback, so the parent's bound value
	/// stays in step.
	/// </summary>
	private async Task CloseShareLinkDialog()
	{
		ShareLink = null;
		ShareLinkVisible = false;
		await ShareLinkVisibleChanged.InvokeAsync(ShareLinkVisible);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// While hidden the component renders nothing but stays alive, so its fields keep their
		// values.
		if (!ShareLinkVisible)
			return;

		// Sequence numbers are fixed constants so that Blazor's diffing can match frames between
		// renders. Each fragment starts its own numbering at 0.
		builder.OpenComponent<SuperDialog>(0);
		builder.AddComponentParameter(1, "IsDialogShown", ShareLinkVisible);
		builder.AddComponentParameter(2, "Width", "450px");
		builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, CloseShareLinkDialog));
		builder.AddComponentParameter(4, "Header", (RenderFragment)(header => header.AddContent(0, L["Dashboard.ShareLink"].Value)));
		builder.AddComponentParameter(5, "Body", (RenderFragment)BuildBody);
		builder.AddComponentParameter(6, "Footer", (RenderFragment)BuildFooter);
		builder.CloseComponent();
	}

	private void BuildBody(RenderTreeBuilder body)
	{
		body.OpenElement(0, "div");
		body.AddAttribute(1, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
		body.AddMarkupContent(2, "<div><i class=\"fas fa-link\"></i></div>");

		body.OpenElement(3, "input");
		body.AddAttribute(4, "type", "text");
		// Added without a value, so it renders as a boolean attribute.
		body.AddAttribute(5, "readonly");
		body.AddAttribute(6, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-background  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
		body.AddAttribute(7, "value", BindConverter.FormatValue(ShareLink));
		// The binder together with SetUpdatesAttributeName reproduces what @bind emits for the
		// value attribute.
		body.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, value => ShareLink = value, ShareLink));
		body.SetUpdatesAttributeName("value");
		body.CloseElement();

		body.AddMarkupContent(9, "<input type=\"hidden\" autofocus>");
		body.CloseElement();

		body.OpenElement(10, "div");
		body.AddAttribute(11, "class", "tw-pt-2");
		body.OpenComponent<ValdetorSimpleInputCheckbox>(12);
		body.AddComponentParameter(13, "LabelText", L["Dashboard.SetAsStandalone"].Value);
		// OnValueChanged regenerates the link, while ValueChanged below stores the new checkbox
		// state.
		body.AddComponentParameter(14, "OnValueChanged", EventCallback.Factory.Create<bool>(this, GenerateLink));
		body.AddComponentParameter(15, "Value", ReadOnly);
		body.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ReadOnly = value));
		body.CloseComponent();
		body.CloseElement();

		body.OpenElement(17, "div");
		body.AddAttribute(18, "class", "tw-pt-2");
		body.OpenComponent<ValdetorSimpleInputCheckbox>(19);
		body.AddComponentParameter(20, "LabelText", L["Dashboard.DisableTimeout"].Value);
		// Regenerates through the same GenerateLink path, so the timeout choice only changes the
		// result when the standalone option is on.
		body.AddComponentParameter(21, "OnValueChanged", EventCallback.Factory.Create<bool>(this, GenerateLink));
		body.AddComponentParameter(22, "Value", DisableTimeout);
		body.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DisableTimeout = value));
		body.CloseComponent();
		body.CloseElement();
	}

	private void BuildFooter(RenderTreeBuilder footer)
	{
		footer.OpenElement(0, "div");
		footer.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

		footer.OpenElement(2, "button");
		footer.AddAttribute(3, "class", "tw-bg-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
		// Copying also closes the dialog and shows a success toast with a Timeout of 3000.
		footer.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyLinkToClipboard));
		footer.AddContent(5, L["Action.Copy"].Value);
		footer.CloseElement();

		footer.OpenElement(6, "button");
		footer.AddAttribute(7, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
		footer.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseShareLinkDialog));
		footer.AddContent(9, L["Action.Cancel"].Value);
		footer.CloseElement();

		footer.CloseElement();
	}
}
