/*
 * Asks the user to confirm removing a named data source. On confirmation it deletes the record
 * through a repository opened on the selected tenant's database file. The parent controls
 * visibility through IsOpen and is told the outcome through OnDeleted and then OnClose; the dialog
 * never sets IsOpen itself. A failure is caught and its message shown inline, and the dialog stays
 * open so the user can retry or cancel.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// Modal dialog for deleting a data source from a project/tenant.
public class MddDeleteDataSourceDialog : ComponentBase
{
	/// <summary>
	/// Text of the last failed delete; while it is null, no error block is rendered.
	/// </summary>
	private string _errorMessage;

	[Inject]
	private MddProjectState ProjectState { get; set; }

	/// Whether the dialog is visible.
	[Parameter]
	public bool IsOpen { get; set; }

	/// Called when the dialog should close.
	[Parameter]
	public EventCallback OnClose { get; set; }

	/// Name of the data source to delete.
	[Parameter]
	public string DataSourceName { get; set; }

	/// Called after a successful delete.
	[Parameter]
	public EventCallback OnDeleted { get; set; }

	/// <summary>
	/// Clears any earlier error whenever parameters arrive while the dialog is open, so reopening
	/// starts clean. A parent re-render while the dialog is open also clears it.
	/// </summary>
	protected override void OnParametersSet()
	{
		if (IsOpen)
		{
			_errorMessage = null;
		}
	}

	private async Task Delete()
	{
		// With no name there is nothing to delete: the click returns, no callback fires and the
		// dialog stays open.
		if (string.IsNullOrEmpty (DataSourceName))
		{
			return;
		}

		try
		{
			// Without a selected tenant there is no database path, so the click returns silently
			// and the dialog stays open.
			if (!ProjectState.IsTenantSelected)
			{
				return;
			}

			// A new database and repository are built on each click from the tenant path.
			ValdetorDataDesignerDatabase database = new ValdetorDataDesignerDatabase (ProjectState.TenantDatabasePath);
			EtlDatasourceRepository repository = new EtlDatasourceRepository (database);
			repository.Delete (DataSourceName);
			// OnDeleted runs before OnClose, so the parent can refresh first. If either callback
			// throws, the catch shows that message even though the record is already gone, and the
			// dialog stays open.
			await OnDeleted.InvokeAsync ();
			await OnClose.InvokeAsync ();
		}
		catch (Exception ex)
		{
			_errorMessage = ex.Message;
		}
	}

	private async Task Cancel()
	{
		await OnClose.InvokeAsync ();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// The sequence numbers are fixed literals, so the renderer can match nodes across renders.
		// Numbers 17 to 19 belong to the optional error block and are skipped when it is absent.
		builder.OpenComponent<MddDialog> (0);
		builder.AddComponentParameter (1, "IsOpen", IsOpen);
		builder.AddComponentParameter (2, "Title", "Delete Data Source");
		builder.AddComponentParameter (3, "OnClose", EventCallback.Factory.Create (this, Cancel));
		builder.AddComponentParameter (4, "WidthClass", "tw-w-[400px]");
		builder.AddAttribute (5, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenElement (6, "div");
			content.AddAttribute (7, "class", "tw-flex tw-flex-col tw-gap-3");
			content.OpenElement (8, "div");
			content.AddAttribute (9, "class", "tw-text-neutral-300 tw-text-sm");
			content.AddMarkupContent (10, "\r\n                Are you sure you want to delete ");
			content.OpenElement (11, "span");
			content.AddAttribute (12, "class", "tw-font-medium tw-text-neutral-100");
			content.AddContent (13, DataSourceName);
			content.CloseElement ();
			content.AddMarkupContent (14, "?\r\n            ");
			content.CloseElement ();
			content.AddMarkupContent (15, "\r\n            ");
			content.AddMarkupContent (16, "<div class=\"tw-text-neutral-500 tw-text-xs\">\r\n                Projects using this data source will need to be reconfigured.\r\n            </div>");

			if (_errorMessage != null)
			{
				content.OpenElement (17, "div");
				content.AddAttribute (18, "class", "tw-text-red-400 tw-text-xs");
				content.AddContent (19, _errorMessage);
				content.CloseElement ();
			}

			content.CloseElement ();
		}));
		builder.AddAttribute (20, "Footer", (RenderFragment)(footer =>
		{
			footer.OpenComponent<MddButton> (21);
			footer.AddComponentParameter (22, "Appearance", MddButtonAppearance.Neutral);
			footer.AddComponentParameter (23, "OnClick", EventCallback.Factory.Create (this, Cancel));
			footer.AddAttribute (24, "ChildContent", (RenderFragment)(label => label.AddContent (25, "Cancel")));
			footer.CloseComponent ();
			footer.AddMarkupContent (26, "\r\n        ");
			footer.OpenComponent<MddButton> (27);
			footer.AddComponentParameter (28, "Appearance", MddButtonAppearance.Accent);
			footer.AddComponentParameter (29, "OnClick", EventCallback.Factory.Create (this, Delete));
			footer.AddComponentParameter (30, "CssClass", "tw-bg-red-600 hover:tw-bg-red-700");
			footer.AddAttribute (31, "ChildContent", (RenderFragment)(label => label.AddContent (32, "Delete")));
			footer.CloseComponent ();
		}));
		builder.CloseComponent ();
	}
}
