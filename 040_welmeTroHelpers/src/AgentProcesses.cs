using System.Diagnostics;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>A running process: its id, its name and the file it runs from (null when it cannot be read).</summary>
public sealed record RunningProgram(int Id, string Name, string? ImagePath);

/// <summary>
/// The agent's processes and whatever else runs from a folder the setup is about to change: the agent is
/// asked to save its recording and close, the rest (the relay Chrome started) is ended.
/// </summary>
public static class AgentProcesses
{
    /// <summary>The agent's process name (its exe without .exe).</summary>
    public const string AgentProcessName = "valdetorTaskMiningAgent";

    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(60);

    /// <summary>Every process this user can see, listed once.</summary>
    public static IReadOnlyList<RunningProgram> AllProcesses()
    {
        var list = new List<RunningProgram>();
        foreach (var process in Process.GetProcesses())
        {
            using (process)
            {
                string? image;
                try
                {
                    image = process.MainModule?.FileName;
                }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or NotSupportedException)
                {
                    image = null; // another user's process, or one that has just ended
                }
                list.Add(new RunningProgram(process.Id, process.ProcessName, image));
            }
        }
        return list;
    }

    /// <summary>The running agents of this user.</summary>
    public static IReadOnlyList<RunningProgram> RunningAgents() =>
        Process.GetProcessesByName(AgentProcessName).Select(p =>
        {
            using (p)
                return new RunningProgram(p.Id, p.ProcessName, null);
        }).ToList();

    /// <summary>Those of <paramref name="processes"/> whose file is inside <paramref name="folder"/>.</summary>
    public static IReadOnlyList<RunningProgram> RunningFrom(string folder, IReadOnlyList<RunningProgram> processes)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        ArgumentNullException.ThrowIfNull(processes);
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
        return processes.Where(p => p.ImagePath != null && p.ImagePath.StartsWith(root, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// Asks the running agent to save its recording and close, by starting <paramref name="agentExe"/> with
    /// <c>--exit</c>, and waits for it to go.
    /// </summary>
    /// <returns>True when an agent was running and has closed; false when none was running.</returns>
    /// <exception cref="InvalidOperationException">The agent is still running after the wait.</exception>
    public static async Task<bool> StopRunningAgentAsync(string agentExe, IProgress<string>? status)
    {
        ArgumentException.ThrowIfNullOrEmpty(agentExe);
        var running = RunningAgents();
        if (running.Count == 0)
            return false;

        status?.Report("Closing the running agent (a running recording is saved first)...");
        using (Process.Start(new ProcessStartInfo(agentExe, "--exit") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(agentExe)! }))
        {
        }

        var deadline = DateTime.UtcNow + StopTimeout;
        while (RunningAgents().Any(agent => running.Any(r => r.Id == agent.Id)))
        {
            if (DateTime.UtcNow > deadline)
                throw new InvalidOperationException(
                    $"The running agent did not close within {StopTimeout.TotalSeconds} seconds. Right-click its tray icon and choose Exit, then run the setup again.");
            await Task.Delay(500);
        }

        Log.Information($"Closed the running agent ({running.Count} process(es))");
        return true;
    }

    /// <summary>Ends every process (but this setup) that runs from <paramref name="folder"/>, so the folder can change.</summary>
    /// <exception cref="InvalidOperationException">A process would not end.</exception>
    public static void ReleaseFolder(string folder, IProgress<string>? progress)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        if (!Directory.Exists(folder))
            return;

        var self = Environment.ProcessId;
        foreach (var program in RunningFrom(folder, AllProcesses()).Where(p => p.Id != self))
        {
            progress?.Report($"Closing {program.Name}, which runs from {folder}...");
            try
            {
                using var process = Process.GetProcessById(program.Id);
                process.Kill();
                if (!process.WaitForExit(10000))
                    throw new InvalidOperationException(
                        $"{program.Name} (pid {program.Id}) runs from {folder} and did not close. Close Chrome and the agent, then run the setup again.");
            }
            catch (ArgumentException)
            {
                // it ended on its own meanwhile
            }
            Log.Information($"Closed {program.Name} (pid {program.Id}), which ran from {folder}");
        }
    }

    /// <summary>Starts the installed agent from its folder.</summary>
    public static void StartAgent(AgentInstallLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        using var process = Process.Start(new ProcessStartInfo(layout.AgentExe) { UseShellExecute = false, WorkingDirectory = layout.AgentFolder })
                            ?? throw new InvalidOperationException($"Windows did not start {layout.AgentExe}.");
        Log.Information($"Started the agent {layout.AgentExe} (pid {process.Id})");
    }
}
