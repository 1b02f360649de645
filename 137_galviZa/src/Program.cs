using daltaRex;
using galviZa.License;
using valdetor.SuperLogging;

namespace galviZa
{
    /// <summary>
    /// The start of galviZa. Its desktop controller, MainForm, is not in the net48 build: it starts the
    /// server's background jobs (ValdetorBackgroundService with ValdetorDbService) and reads the secret
    /// vault (ValdetorSecrets), which stand on the server's EF Core 10 model and build for net10.0 only.
    /// Until it builds, the windows it would open start here by argument:
    /// --license opens the licence window (MainForm's License menu item); --docker opens the Docker setup
    /// (136), which nothing in the first commit opens.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            ValdetorLogHelper.InitializeStandardLogging("galviZa");
            try
            {
                ApplicationConfiguration.Initialize();
                switch (args.FirstOrDefault())
                {
                    case "--license":
                        Application.Run(new LicenseForm("cyraNex - desktop License"));
                        return 0;
                    case "--docker":
                        Application.Run(new ConfigureDockerForm());
                        return 0;
                    default:
                        Log.Error("galviZa: the desktop controller (MainForm) is not in this build; start a window with --license or --docker");
                        return 2;
                }
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }
    }
}
