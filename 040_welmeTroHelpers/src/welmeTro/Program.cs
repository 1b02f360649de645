using System.Globalization;
using valdetor.SuperLogging;
using welmeTro.Forms;
using welmeTro.Helpers;

namespace welmeTro
{
    /// <summary>How the setup wizard was started: to install (or repair), to update at once, or to uninstall.</summary>
    public enum WizardStart
    {
        Install,
        Update,
        Uninstall,
    }

    /// <summary>
    /// The start of welmeTro, the Task Mining Agent's setup. With valdetorTaskMiningAgent.zip and VersionInfo.txt
    /// beside it, it installs from them (offline). Arguments: --info opens the diagnostic window; --uninstall
    /// (the Programs and Features entry) removes the agent, without a window with --silent; --update installs the
    /// available version at once; --version V installs that released build; --wait-for-pid P (added by the copy
    /// the setup relocates itself to) waits for the setup that started it to exit.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            ValdetorLogHelper.InitializeStandardLogging("welmeTro");
            try
            {
                return Run(args);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "The setup failed");
                if (!args.Contains("--silent"))
                    MessageBox.Show(ex.Message, "valdetor Task Mining Agent Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        private static int Run(string[] args)
        {
            var self = Environment.ProcessPath ?? throw new InvalidOperationException("The setup cannot tell its own path.");

            var waitFor = ValueOf(args, "--wait-for-pid");
            if (waitFor != null)
                SelfRelocation.WaitForParentAsync(int.Parse(waitFor, CultureInfo.InvariantCulture)).GetAwaiter().GetResult();

            TempSetupCleanup.RemoveOldCopies(Path.GetTempPath(), self);

            var offline = OfflinePackage.Find(AppContext.BaseDirectory);
            if (offline != null)
                Log.Information($"Offline package: {offline.ZipPath}");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Contains("--info"))
            {
                Application.Run(new InfoForm(offline));
                return 0;
            }

            var uninstall = args.Contains("--uninstall");
            if (uninstall && args.Contains("--silent"))
                return UninstallSilently(args, self);

            var start = uninstall ? WizardStart.Uninstall : args.Contains("--update") ? WizardStart.Update : WizardStart.Install;
            using var wizard = new SetupWizardForm(start, new VersionChecker(offline, ValueOf(args, "--version")));
            Application.Run(wizard);
            return wizard.Failed ? 1 : 0;
        }

        /// <summary>The quiet uninstall of Programs and Features: no window, the outcome in the log and the exit code.</summary>
        private static int UninstallSilently(string[] args, string self)
        {
            var existing = InstallationDetector.Detect();
            if (existing == null)
            {
                Log.Information("Silent uninstall: the agent is not installed for this user");
                return 0;
            }

            // The installed copy cannot delete its own folder: a copy in the temp folder takes over.
            if (SelfRelocation.MustRelocate(existing.Layout, self))
            {
                SelfRelocation.RelaunchFromTemp(args.Where((_, i) => !IsWaitForPid(args, i)).ToList());
                return 0;
            }

            UninstallHelper.UninstallAsync(existing.Layout, null).GetAwaiter().GetResult();
            return 0;
        }

        private static bool IsWaitForPid(string[] args, int i) =>
            args[i] == "--wait-for-pid" || (i > 0 && args[i - 1] == "--wait-for-pid");

        /// <summary>The value after <paramref name="name"/>, or null when the argument is not given.</summary>
        private static string? ValueOf(string[] args, string name)
        {
            var at = Array.IndexOf(args, name);
            if (at < 0)
                return null;
            return at + 1 < args.Length ? args[at + 1] : throw new ArgumentException($"{name} needs a value.");
        }
    }
}
