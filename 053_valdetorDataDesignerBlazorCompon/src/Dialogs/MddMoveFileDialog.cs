using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// Modal dialog for moving a project file into another of the project's editable folders.
public class MddMoveFileDialog : ComponentBase
{
	/// The explorer's editable categories (Backup and Build are read-only).
	private static readonly string[] Categories = { "Python", "CaseAttributes", "Activities", "Schema", "Documentation", "Copilot", "Playground" };

	private string _target = "";
	private string _errorMessage;

	[Parameter]
	public bool IsOpen { get; set; }

	[Parameter]
	public EventCallback OnClose { get; set; }

	/// File to move.
	[Parameter]
	public FileInfo File { get; set; }

	/// Called after a successful move with the old and the new file.
	[Parameter]
	public EventCallback<(FileInfo, FileInfo)> OnMoved { get; set; }

	private string CurrentCategory => File?.Directory?.Name ?? "";

	protected override void OnParametersSet()
	{
		if (IsOpen)
		{
			_target = Categories.FirstOrDefault(c => c != CurrentCategory) ?? "";
			_errorMessage = null;
		}
	}

	/// <summary>
	/// Moves the file into the sibling folder of the chosen category; a file of the same name
	/// already there is refused with a message.
	/// </summary>
	private async Task Move()
	{
		if (File?.Directory?.Parent == null || string.IsNullOrEmpty(_target) || _target == CurrentCategory)
		{
			return;
		}

		var directory = Path.Combine(File.Directory.Parent.FullName, _target);
		var target = new FileInfo(Path.Combine(directory, File.Name));
		if (target.Exists)
		{
			_errorMessage = $"{_target} already holds a file named '{File.Name}'.";
			return;
		}

		try
		{
			Directory.CreateDirectory(directory);
			System.IO.File.Move(File.FullName, target.FullName);
			await OnMoved.InvokeAsync((File, target));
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
		builder.AddComponentParameter(2, "Title", "Move File");
		builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
		builder.AddComponentParameter(4, "WidthClass", "tw-w-[400px]");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenElement(6, "div");
			content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");
			content.OpenElement(8, "select");
			content.AddAttribute(9, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm");
			content.AddAttribute(10, "value", BindConverter.FormatValue(_target));
			content.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { _target = value; }, _target));
			content.SetUpdatesAttributeName("value");
			foreach (var category in Categories.Where(c => c != CurrentCategory))
			{
				content.OpenElement(12, "option");
				content.AddAttribute(13, "value", category);
				content.AddContent(14, category);
				content.CloseElement();
			}
			content.CloseElement();
			if (_errorMessage != null)
			{
				content.OpenElement(15, "div");
				content.AddAttribute(16, "class", "tw-text-red-400 tw-text-xs");
				content.AddContent(17, _errorMessage);
				content.CloseElement();
			}
			content.CloseElement();
		}));
		builder.AddAttribute(18, "Footer", (RenderFragment)(footer =>
		{
			footer.OpenComponent<MddButton>(19);
			footer.AddComponentParameter(20, "Appearance", MddButtonAppearance.Neutral);
			footer.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, Cancel));
			footer.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, "Cancel")));
			footer.CloseComponent();
			footer.OpenComponent<MddButton>(24);
			footer.AddComponentParameter(25, "Appearance", MddButtonAppearance.Accent);
			footer.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, Move));
			footer.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddContent(28, "Move")));
			footer.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
