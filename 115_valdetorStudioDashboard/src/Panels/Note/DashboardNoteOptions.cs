/*
 * Holds note panel styling, read from the panel's extra options by JSON property name.
 */
namespace valdetor.Studio.Dashboard.Panels.Note
{
    public class DashboardNoteOptions
    {
        public double PanelTextSize { get; set; }

        public bool PanelDisableTitle { get; set; }

        public int PanelTextWeight { get; set; }
    }
}
