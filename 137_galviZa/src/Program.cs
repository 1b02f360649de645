using System.Text.Json;
using daltaRex;
using galviZa.Configuration;
using galviZa.License;
using galviZa.Troubleshooting;
using valdetor.Studio.WinformConfiguration;
using valdetor.SuperLogging;

namespace galviZa
{
    /// <summary>
    /// The start of galviZa. Its desktop controller, MainForm, is not in the net48 build: it starts the
    /// server's background jobs (111 ValdetorBackgroundService with 013 ValdetorDbService), which stand on
    /// the server's EF Core 10 model and build for net10.0 only. Until it builds, the windows it would open
    /// start here by argument: --license the licence window (its window menu's License item), --info the
    /// troubleshooting window (its Troubleshoot item), --database the SQLite database configuration for the
    /// vault that appsettings.json beside the program names (the Database item, which MainForm does not
    /// handle), --docker the Docker setup of 136, which nothing in the first commit opens.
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
                    case "--info":
                        Application.Run(new ApplicationInformation(ReadVaultName()));
                        return 0;
                    case "--database":
                        Application.Run(new SqliteDatabaseConfigurationForm(ReadVaultName(), ProductNameEnum.galviZa) { StartedManually = true });
                        return 0;
                    case "--docker":
                        Application.Run(new ConfigureDockerForm());
                        return 0;
                    default:
                        Log.Error("galviZa: the desktop controller (MainForm) is not in this build; start a window with --license, --info, --database or --docker");
                        return 2;
                }
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        /// <summary>ValdetorVaultName of appsettings.json beside the program; null when it has none.</summary>
        private static string? ReadVaultName()
        {
            var settings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
            if (!File.Exists(settings))
            {
                return null;
            }

            using var document = JsonDocument.Parse(File.ReadAllText(settings));
            return document.RootElement.TryGetProperty("ValdetorVaultName", out var name) ? name.GetString() : null;
        }
    }
}
