/*
 * Applies WinForms visual styles, GDI text rendering and system-aware DPI scaling before any form
 * is shown.
 */
using System.Windows.Forms;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
