using Microsoft.AspNetCore.Components;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    public partial class MddUnsavedChangesDialog
    {
        [Parameter]
        public bool IsOpen { get; set; }

        /// <summary>
        /// When null or empty, a generic prompt asking to save before closing is shown instead of
        /// the file name.
        /// </summary>
        [Parameter]
        public string? FileName { get; set; }

        /// <summary>
        /// Called when user chooses to save and close.
        /// </summary>
        [Parameter]
        public EventCallback OnSave { get; set; }

        /// <summary>
        /// Called when user chooses to discard and close.
        /// </summary>
        [Parameter]
        public EventCallback OnDontSave { get; set; }

        /// <summary>
        /// Called when user cancels (stays open).
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }
    }
}
