using torvoVan.Forms;
using valdetor.SuperLogging;

namespace torvoVan
{
    /// <summary>
    /// The start of torvoVan, galviZa's installer and uninstaller. With galviZa.zip and
    /// VersionInfo.txt beside the program it installs from them (offline mode). --info opens the
    /// diagnostic window; otherwise the setup wizard runs.
    /// </summary>
    public static class Program
    {
        public static string? OfflineZipPath { get; private set; }

        public static string? OfflineVersionPath { get; private set; }

        public static bool IsOfflineMode => OfflineZipPath != null && OfflineVersionPath != null;

        [STAThread]
        public static void Main(string[] args)
        {
            ValdetorLogHelper.InitializeStandardLogging("torvoVan");

            var zip = Path.Combine(AppContext.BaseDirectory, "galviZa.zip");
            var version = Path.Combine(AppContext.BaseDirectory, "VersionInfo.txt");
            if (File.Exists(zip) && File.Exists(version))
            {
                OfflineZipPath = zip;
                OfflineVersionPath = version;
                Log.Information($"Offline mode: {zip}");
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(args.Contains("--info") ? new InfoForm() : new SetupWizardForm());
            Log.CloseAndFlush();
        }
    }
}
