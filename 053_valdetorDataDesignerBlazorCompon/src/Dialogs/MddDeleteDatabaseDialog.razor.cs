/*
 * Asks the user to confirm deleting a database file by its bare name. On confirmation it removes
 * the file from the project's databases directory. The parent controls visibility through IsOpen
 * and is notified through OnDeleted and then OnClose. The error message survives re-renders and is
 * reset only when the dialog goes from closed to open, which _wasOpen tracks. A failure is logged
 * with the full exception and shown to the user as a fixed message naming the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// Modal dialog for deleting an analysis database file from the Databases folder.
public class MddDeleteDatabaseDialog : ComponentBase
{
	private string _errorMessage;
	/// <summary>
	/// IsOpen as of the previous parameter set, used to detect the closed-to-open transition.
	/// </summary>
	private bool _wasOpen;

	[Inject]
	private MddProjectState ProjectState { get; set; }

	/// Whether the dialog is visible.
	[Parameter]
	public bool IsOpen { get; set; }

	/// Called when the dialog should close.
	[Parameter]
	public EventCallback OnClose { get; set; }

	/// File name (bare name with extension) to delete.
	[Parameter]
	public string FileName { get; set; }

	/// Called after a successful delete.
	[Parameter]
	public EventCallback OnDeleted { get; set; }

	protected override void OnParametersSet()
	{
		// Resetting only on that transition keeps an error visible while the dialog stays open.
		// For example, false then true clears the error, but true then true keeps it.
		if (IsOpen && !_wasOpen)
		{
			_errorMessage = null;
		}

		_wasOpen = IsOpen;
	}

	private async Task Delete()
	{
		if (string.IsNullOrEmpty (FileName))
		{
			return;
		}

		try
		{
			// Joins the bare FileName to the directory taken from the shared project state.
			string target = Path.Combine (ProjectState.DatabasesDirectoryPath, FileName);

			// A file that is already gone is not treated as an error: the delete is skipped and
			// the success callbacks still fire.
			if (File.Exists (target))
			{
				File.Delete (target);
			}

			// OnDeleted runs before OnClose. An exception from either callback lands in the catch
			// below and keeps the dialog open.
			await OnDeleted.InvokeAsync ();
			await OnClose.InvokeAsync ();
		}
		catch (Exception ex)
		{
			// The full exception goes to the log, while the user sees a fixed message that names
			// the file.
			Log.Error (ex, "MddDeleteDatabaseDialog - Error deleting database {FileName}", FileName);
			_errorMessage = "Failed to delete '" + FileName + "'. The file may be in use.";
		}
	}

	private async Task Cancel()
	{
		await OnClose.InvokeAsync ();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Fixed sequence numbers keep the render diff stable. Numbers 17 to 19 form the error
		// block, emitted only while _errorMessage is set.
		builder.OpenComponent<MddDialog> (0);
		builder.AddComponentParameter (1, "IsOpen", IsOpen);
		builder.AddComponentParameter (2, "Title", "Delete Database");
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
			content.AddContent (13, FileName);
			content.CloseElement ();
			content.AddMarkupContent (14, "?\r\n            ");
			content.CloseElement ();
			content.AddMarkupContent (15, "\r\n            ");
			content.AddMarkupContent (16, "<div class=\"tw-text-neutral-500 tw-text-xs\">This action cannot be undone.</div>");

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
			// Binding with this as the receiver makes the component re-render after Delete
			// finishes, so a newly set error appears.
			footer.AddComponentParameter (29, "OnClick", EventCallback.Factory.Create (this, Delete));
			footer.AddComponentParameter (30, "CssClass", "tw-bg-red-600 hover:tw-bg-red-700");
			footer.AddAttribute (31, "ChildContent", (RenderFragment)(label => label.AddContent (32, "Delete")));
			footer.CloseComponent ();
		}));
		builder.CloseComponent ();
	}
}
