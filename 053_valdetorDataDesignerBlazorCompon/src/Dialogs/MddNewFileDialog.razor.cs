/*
 * Backs a dialog that adds a new file to the active project. While the dialog is open, each
 * parameter update resets the category from Category (default "CaseAttributes"), clears the typed
 * name and clears any error. Create trims the name, adds the category's extension, rejects invalid
 * file-name characters, asks ProjectState to create the file, then raises OnFileCreated and
 * OnClose.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    public partial class MddNewFileDialog
    {
        [Parameter]
        public bool IsOpen { get; set; }

        /// <summary>
        /// Optional category to pre-select (e.g., "CaseAttributes", "Activities", "Playground").
        /// </summary>
        [Parameter]
        public string? Category { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<FileInfo> OnFileCreated { get; set; }

        [Inject]
        private MddProjectState ProjectState { get; set; } = null!;

        private string _selectedCategory = "CaseAttributes";
        private string _fileName = "";
        private string? _errorMessage;

        protected override void OnParametersSet()
        {
            // Blazor calls this on every parameter update, so a parent re-render while the dialog
            // is open also wipes a name the user has typed.
            if (IsOpen)
            {
                _selectedCategory = Category ?? "CaseAttributes";
                _fileName = "";
                _errorMessage = null;
            }
        }

        private string GetExtension()
        {
            // For example, "Python" gives ".py", and "CaseAttributes" or any unknown category
            // gives ".sql".
            return _selectedCategory switch
            {
                "Python" => ".py",
                "Documentation" => ".md",
                _ => ".sql"
            };
        }

        private async Task Create()
        {
            // A blank name or no active project returns without setting an error message.
            if (string.IsNullOrWhiteSpace(_fileName) || ProjectState.ActiveProject == null)
            {
                return;
            }

            var ext = GetExtension();
            var name = _fileName.Trim();

            // Ensure the correct extension
            if (!name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            {
                // For example, "orders" in CaseAttributes becomes "orders.sql". "Orders.SQL" is
                // left as is because the check ignores case.
                name += ext;
            }

            // Validate the file name
            var invalidChars = Path.GetInvalidFileNameChars();
            // The check runs after the extension is added, so the full final name is validated.
            if (name.IndexOfAny(invalidChars) >= 0)
            {
                _errorMessage = "File name contains invalid characters.";
                return;
            }

            var fileInfo = ProjectState.CreateProjectFile(name, _selectedCategory);
            // Listeners receive the created file before OnClose fires.
            await OnFileCreated.InvokeAsync(fileInfo);
            await OnClose.InvokeAsync();
        }

        private async Task Cancel()
        {
            await OnClose.InvokeAsync();
        }
    }
}
