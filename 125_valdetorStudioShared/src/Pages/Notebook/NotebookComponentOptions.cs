/*
 * Groups the settings for a notebook component: display and mode flags, event callbacks, a block
 * id and a page type, with no logic of its own. Every bool starts false, whether or not an
 * initializer is written out.
 */
using System;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.Notebook
{
	public class NotebookComponentOptions
	{
		public NotebookComponentOptions()
		{
		}

		public bool KeepPanelsOpen { get; set; } = false;

		public bool HideAddCalculatorButton { get; set; } = false;

		public bool Collapsible { get; set; } = false;

		public bool HideAddFilterButton { get; set; } = false;

		public bool HideCollaspeButton { get; set; } = false;

		public bool HideCommandBar { get; set; } = false;

		public bool HideAddAlertButton { get; set; } = false;

		public bool Scrollable { get; set; }

		public bool HideCopyButton { get; set; }

		public bool HidePasteBlockButton { get; set; }

		public bool HideGenerateThumbnailButton { get; set; }

		public bool HideDatasetButton { get; set; } = false;

		public bool MiniMode { get; set; } = false;

		public bool HideClearFilterButton { get; set; } = false;

		public bool InMemory { get; set; } = false;

		public bool ReadOnlyMode { get; set; } = false;

		/// <summary>
		/// An EventCallback that is never assigned stays at its default value, and invoking a
		/// default EventCallback does nothing.
		/// </summary>
		public EventCallback OnFirstRendered { get; set; }

		public EventCallback UpdateParent { get; set; }

		public EventCallback OnNotebookEvent { get; set; }

		public bool IsMainNotebook { get; set; } = false;

		/// <summary>
		/// Stays Guid.Empty until a caller sets it.
		/// </summary>
		public Guid BlockId { get; set; }

		public bool CompareMode { get; set; } = false;

		public bool HideBlockParameters { get; set; } = false;

		public bool DisableExecutionQueue { get; set; } = false;

		public bool LeadNotebook { get; set; } = false;

		/// <summary>
		/// Carries the command, the block and the notebook together as one tuple argument.
		/// </summary>
		public EventCallback<(EBlockCommand command, BaseBlock block, ValdetorNotebook notebook)> OnNotebookCommandEvent { get; set; }

		public EventCallback OnGenerateThumbnailClicked { get; set; }

		public bool Shared { get; set; }

		public bool HideEditorTitleDescription { get; set; } = false;

		/// <summary>
		/// Starts at the enum's zero value until it is set.
		/// </summary>
		public EPageRoutes PageType { get; set; }
	}
}
