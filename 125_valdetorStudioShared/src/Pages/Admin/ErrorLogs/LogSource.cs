namespace valdetor.Studio.Shared.Pages.Admin.ErrorLogs
{
    /// <summary>
    /// Values are implicit, with CyraNex = 0. Declaration order sets the numbers.
    /// </summary>
    public enum LogSource
    {
        CyraNex,
        DataDesigner,
        Api,
        SolvoVex,
        GalreRex,
        JalleTia,
        GalviZaApp,
        ValdetorUpdaterDesktop,
        ValdetorInstallerDesktop,
        TorvoVan
    }
}
