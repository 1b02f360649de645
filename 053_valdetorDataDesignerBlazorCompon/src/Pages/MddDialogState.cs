/*
 * Static dialog state for the designer: twelve visibility flags say which dialog is open, two
 * context values carry the data a dialog reads when it opens, and an optional change callback lets
 * listeners react. Being static, one copy of this state serves the whole process, not one
 * component instance. Callers set the context before raising the matching flag.
 */
using System;
using valdetor.DataDesigner.Blazor.Models;

namespace valdetor.DataDesigner.Blazor.Components.Pages
{
    /// <summary>
    /// Shared state container for MDD dialogs.
    /// </summary>
    public static partial class MddDialogState
    {
        // Dialog visibility flags
        public static bool ShowOpenProject { get; set; }
        public static bool ShowCreateProject { get; set; }
        public static bool ShowNewFile { get; set; }
        public static bool ShowDeleteProject { get; set; }
        public static bool ShowBuild { get; set; }
        public static bool ShowUnsavedChanges { get; set; }
        public static bool ShowEditProject { get; set; }
        public static bool ShowAIEventLogBuilder { get; set; }
        public static bool ShowUploadProject { get; set; }
        public static bool ShowReplacementText { get; set; }
        public static bool ShowBackupProject { get; set; }
        public static bool ShowAbout { get; set; }

        // Dialog context (set before opening)
        public static string? NewFileCategory { get; set; }
        /// <summary>
        /// Holds the tab the unsaved-changes dialog is asking about. It is null whenever that
        /// dialog has no tab to report.
        /// </summary>
        public static MddTab? UnsavedChangesTab { get; set; }

        // Change notification
        public static Action? OnChanged { get; set; }

        /// <summary>
        /// Clears all twelve flags and both context values. It leaves OnChanged attached and does
        /// not invoke it, so listeners keep their subscription but are not told about the reset.
        /// </summary>
        public static void Reset()
        {
            ShowOpenProject = false;
            ShowCreateProject = false;
            ShowNewFile = false;
            ShowDeleteProject = false;
            ShowBuild = false;
            ShowUnsavedChanges = false;
            ShowEditProject = false;
            ShowAIEventLogBuilder = false;
            ShowUploadProject = false;
            ShowReplacementText = false;
            ShowBackupProject = false;
            ShowAbout = false;
            NewFileCategory = null;
            UnsavedChangesTab = null;
        }
    }
}
