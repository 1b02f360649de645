/*
 * Confirms and performs deletion of a single file given as a FileInfo. It then hands that same
 * FileInfo back through OnDeleted so the parent knows which entry went away. The parent owns
 * visibility through IsOpen; the dialog only raises OnDeleted and OnClose. Errors are caught and
 * shown inline from the exception message.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// Modal dialog for deleting a file.
public class MddDeleteFileDialog : ComponentBase
{
	/// <summary>
	/// Text of the last failure; while it is null, the error block is hidden.
	/// </summary>
	private string _errorMessage;

	/// Whether the dialog is visible.
	[Parameter]
	public bool IsOpen { get; set; }

	/// Called when the dialog should close.
	[Parameter]
	public EventCallback OnClose { get; set; }

	/// File to delete.
	[Parameter]
	public FileInfo File { get; set; }

	/// Called after a successful delete.
	[Parameter]
	public EventCallback<FileInfo> OnDeleted { get; set; }

	protected override void OnParametersSet()
	{
		// Any parameter set that arrives while the dialog is open clears the error, including a
		// plain parent re-render, not only the moment it opens.
		if (IsOpen)
		{
			_errorMessage = null;
		}
	}

	private async Task Delete()
	{
		// With no File assigned, the Delete button does nothing and the dialog stays open.
		if (File == null)
		{
			return;
		}

		try
		{
			// Fully qualified because the File property hides the System.IO.File type inside this
			// class.
			System.IO.File.Delete (File.FullName);
			// The deleted FileInfo is passed back as the event argument. OnClose follows only if
			// this call returns without throwing.
			await OnDeleted.InvokeAsync (File);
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
		// Literal sequence numbers let the renderer diff stably; 17 to 19 appear only when an
		// error is set.
		builder.OpenComponent<MddDialog> (0);
		builder.AddComponentParameter (1, "IsOpen", IsOpen);
		builder.AddComponentParameter (2, "Title", "Delete File");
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
			// The null-conditional lets the dialog render before a file is assigned; the name span
			// is then empty.
			content.AddContent (13, File?.Name);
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
			// Binding with this as the receiver re-renders the component after Delete completes,
			// so a caught error becomes visible.
			footer.AddComponentParameter (29, "OnClick", EventCallback.Factory.Create (this, Delete));
			footer.AddComponentParameter (30, "CssClass", "tw-bg-red-600 hover:tw-bg-red-700");
			footer.AddAttribute (31, "ChildContent", (RenderFragment)(label => label.AddContent (32, "Delete")));
			footer.CloseComponent ();
		}));
		builder.CloseComponent ();
	}
}
