using System;
using valdetor.DataDesigner.Blazor.Models;

namespace valdetor.DataDesigner.Blazor.Components.Pages
{
    /// <summary>
    /// Static bridge for dialog state set by components that don't own dialogs
    /// (e.g., MddViewer template cards) and consumed by MddLayout which does.
    /// The layout subscribes to OnChanged and opens the matching dialog.
    /// </summary>
    public static partial class MddDialogState
    {
        /// <summary>Set true to request the Create From Template dialog to open.</summary>
        public static bool ShowTemplate { get; set; }

        /// <summary>Pre-selected template name passed to the dialog (e.g., "Python Taxi Trips").</summary>
        public static string TemplateName { get; set; }

        /// <summary>Request the layout to open the Create From Template dialog.</summary>
        public static void RequestCreateFromTemplate(string templateName = null)
        {
            // The flag and name are set before OnChanged fires, so the layout sees them when it
            // handles the change.
            ShowTemplate = true;
            TemplateName = templateName;
            OnChanged?.Invoke();
        }

        /// <summary>Request the layout to open the New File dialog for the given category.</summary>
        public static void RequestNewFile(string category = null)
        {
            // The category may be null, which means no category is pre-selected. Subscribers read
            // the static values right after they are set here.
            ShowNewFile = true;
            NewFileCategory = category;
            OnChanged?.Invoke();
        }
    }
}
