using System.Diagnostics;
using valdetor.Studio.Types;

namespace torvoVan.Helpers
{
    /// <summary>Finds whether Docker Desktop is installed on this machine and running.</summary>
    public static class DockerDesktopReader
    {
        /// <summary>Where the Docker Desktop installer puts its program.</summary>
        public static string ExecutablePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Docker", "Docker", "Docker Desktop.exe");

        public static DockerDesktopState Read()
        {
            if (!File.Exists(ExecutablePath))
                return DockerDesktopState.Missing;

            var processes = Process.GetProcessesByName("Docker Desktop");
            try
            {
                return processes.Length > 0 ? DockerDesktopState.Running : DockerDesktopState.NotRunning;
            }
            finally
            {
                foreach (var process in processes)
                    process.Dispose();
            }
        }
    }

    /// <summary>What the installer tells the user about Docker Desktop.</summary>
    public static class DockerDesktop
    {
        /// <summary>
        /// The setup wizard's notice for <paramref name="state"/>; null when Docker Desktop needs no
        /// attention (running, or its state could not be read).
        /// </summary>
        public static string? SetupNotice(DockerDesktopState state)
        {
            switch (state)
            {
                case DockerDesktopState.Missing:
                    return "AI Process Intelligence runs in Docker Desktop, which is not installed. You can install galviZa now and Docker Desktop later.";
                case DockerDesktopState.NotRunning:
                    return "Docker Desktop is installed but not running. Start it before you use AI Process Intelligence.";
                case DockerDesktopState.NeedsReopen:
                    return "Docker Desktop must be closed and opened again before AI Process Intelligence can use it.";
                default:
                    return null;
            }
        }
    }
}
