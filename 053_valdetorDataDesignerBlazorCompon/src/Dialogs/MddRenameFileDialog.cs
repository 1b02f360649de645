using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// Modal dialog for renaming a project file within its folder.
public class MddRenameFileDialog : ComponentBase
{
	private string _newName = "";
	private string _errorMessage;

	[Parameter]
	public bool IsOpen { get; set; }

	[Parameter]
	public EventCallback OnClose { get; set; }

	/// File to rename.
	[Parameter]
	public FileInfo File { get; set; }

	/// Called after a successful rename with the old and the new file.
	[Parameter]
	public EventCallback<(FileInfo, FileInfo)> OnRenamed { get; set; }

	protected override void OnParametersSet()
	{
		if (IsOpen)
		{
			_newName = File?.Name ?? "";
			_errorMessage = null;
		}
	}

	/// <summary>
	/// The extension is kept when the new name has none; a name with invalid characters or one
	/// already taken in the folder is refused with a message.
	/// </summary>
	private async Task Rename()
	{
		if (File == null || string.IsNullOrWhiteSpace(_newName))
		{
			return;
		}

		var name = _newName.Trim();
		if (string.IsNullOrEmpty(Path.GetExtension(name)))
		{
			name += File.Extension;
		}
		if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
		{
			_errorMessage = "File name contains invalid characters.";
			return;
		}

		var target = new FileInfo(Path.Combine(File.DirectoryName!, name));
		if (target.Exists)
		{
			_errorMessage = $"A file named '{name}' already exists.";
			return;
		}

		try
		{
			System.IO.File.Move(File.FullName, target.FullName);
			await OnRenamed.InvokeAsync((File, target));
			await OnClose.InvokeAsync();
		}
		catch (Exception ex)
		{
			_errorMessage = ex.Message;
		}
	}

	private async Task Cancel()
	{
		await OnClose.InvokeAsync();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MddDialog>(0);
		builder.AddComponentParameter(1, "IsOpen", IsOpen);
		builder.AddComponentParameter(2, "Title", "Rename File");
		builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
		builder.AddComponentParameter(4, "WidthClass", "tw-w-[400px]");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenElement(6, "div");
			content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");
			content.OpenElement(8, "input");
			content.AddAttribute(9, "type", "text");
			content.AddAttribute(10, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
			content.AddAttribute(11, "value", BindConverter.FormatValue(_newName));
			content.AddAttribute(12, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { _newName = value; }, _newName));
			content.SetUpdatesAttributeName("value");
			content.CloseElement();
			if (_errorMessage != null)
			{
				content.OpenElement(13, "div");
				content.AddAttribute(14, "class", "tw-text-red-400 tw-text-xs");
				content.AddContent(15, _errorMessage);
				content.CloseElement();
			}
			content.CloseElement();
		}));
		builder.AddAttribute(16, "Footer", (RenderFragment)(footer =>
		{
			footer.OpenComponent<MddButton>(17);
			footer.AddComponentParameter(18, "Appearance", MddButtonAppearance.Neutral);
			footer.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, Cancel));
			footer.AddAttribute(20, "ChildContent", (RenderFragment)(label => label.AddContent(21, "Cancel")));
			footer.CloseComponent();
			footer.OpenComponent<MddButton>(22);
			footer.AddComponentParameter(23, "Appearance", MddButtonAppearance.Accent);
			footer.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, Rename));
			footer.AddComponentParameter(25, "Disabled", string.IsNullOrWhiteSpace(_newName));
			footer.AddAttribute(26, "ChildContent", (RenderFragment)(label => label.AddContent(27, "Rename")));
			footer.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
