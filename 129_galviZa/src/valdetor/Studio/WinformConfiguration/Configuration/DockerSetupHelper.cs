using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using valdetor.Services.Docker;
using valdetor.SuperLogging;

namespace valdetor.Studio.WinformConfiguration.Configuration
{
	/// <summary>
	/// Works out how far a Windows host is from a running Docker engine, and runs the step that brings it
	/// closer: on Windows 10/11 through Docker Desktop, on Windows Server through WSL2 with Docker Engine
	/// inside Ubuntu, exposed on tcp://127.0.0.1:2375. Other hosts can only use an engine that already
	/// answers there.
	/// </summary>
	public static class DockerSetupHelper
	{
		/// <summary>The endpoint the WSL setup exposes Docker Engine on.</summary>
		public const string WslDockerEndpoint = "tcp://127.0.0.1:2375";

		private static readonly string[] DockerDesktopPaths =
		{
			@"C:\Program Files\Docker\Docker\Docker Desktop.exe",
			@"C:\Program Files (x86)\Docker\Docker\Docker Desktop.exe",
		};

		public enum HostKind
		{
			Other,
			Windows10Or11,
			WindowsServer,
		}

		public enum SetupStateCode
		{
			Unknown,
			NoViableHost,
			NoVirtualizationSupport,
			ExistingWindowsDocker,
			FeaturesMissing,
			RebootRequired,
			UbuntuMissing,
			DistroMissing,
			DockerEngineMissing,
			DockerEngineDaemonDown,
			DockerDesktopDownloadNeeded,
			DockerDesktopRequiresUi,
			Ready,
		}

		/// <summary>What DetectState found; Code is the first step still missing.</summary>
		public class ServerState
		{
			public HostKind HostKind { get; set; }
			public SetupStateCode Code { get; set; }
			public string Message { get; set; }
			public bool VirtFirmwareEnabled { get; set; }
			public bool HypervisorPresent { get; set; }
			public bool WslFeatureEnabled { get; set; }
			public bool VmpFeatureEnabled { get; set; }
			public string DistroName { get; set; }
			public bool DockerInstalled { get; set; }
			public bool DockerReachable { get; set; }
			public string DockerProvider { get; set; }
		}

		/// <summary>The outcome of one setup step: its output, and an error message when it failed.</summary>
		public class ActionResult
		{
			public bool Success { get; set; }
			public string Output { get; set; }
			public string ErrorMessage { get; set; }
		}

		public static ServerState DetectState()
		{
			var state = new ServerState { HostKind = DetectHostKind() };

			if (state.HostKind == HostKind.Other)
			{
				ProbeDocker(state, WslDockerEndpoint, "Docker Engine");
				return Finish(state, state.DockerReachable ? SetupStateCode.Ready : SetupStateCode.NoViableHost,
					state.DockerReachable
						? $"Docker ({state.DockerProvider}) answers on {WslDockerEndpoint}."
						: $"No Docker engine answers on {WslDockerEndpoint}, and this host ({Environment.OSVersion.VersionString}) is not Windows, so none can be set up from here.");
			}

			var windowsDocker = IsWindowsDockerServiceRunning();

			if (state.HostKind == HostKind.Windows10Or11)
			{
				if (windowsDocker)
					return Finish(state, SetupStateCode.ExistingWindowsDocker, "A Windows-mode Docker service is running; it must be stopped first.");
				if (!DockerDesktopPaths.Any(File.Exists))
					return Finish(state, SetupStateCode.DockerDesktopDownloadNeeded, "Docker Desktop is not installed.");
				if (Process.GetProcessesByName("Docker Desktop").Length == 0)
					return Finish(state, SetupStateCode.DockerDesktopRequiresUi, "Docker Desktop is installed but not running.");
				ProbeDocker(state, DockerService.DefaultEndpointForOs(), "Docker Desktop");
				return state.DockerReachable
					? Finish(state, SetupStateCode.Ready, "Docker Desktop is running and answers.")
					: Finish(state, SetupStateCode.DockerEngineDaemonDown, "Docker Desktop is running but its engine does not answer yet.");
			}

			state.VirtFirmwareEnabled = QueryWmiFlag("SELECT VirtualizationFirmwareEnabled FROM Win32_Processor", "VirtualizationFirmwareEnabled");
			state.HypervisorPresent = QueryWmiFlag("SELECT HypervisorPresent FROM Win32_ComputerSystem", "HypervisorPresent");
			if (!state.VirtFirmwareEnabled && !state.HypervisorPresent)
				return Finish(state, SetupStateCode.NoVirtualizationSupport, "Hardware virtualization is not enabled, so WSL2 cannot run.");
			if (windowsDocker)
				return Finish(state, SetupStateCode.ExistingWindowsDocker, "A Windows-mode Docker service is running; it must be stopped first.");

			state.WslFeatureEnabled = IsFeatureEnabled("Microsoft-Windows-Subsystem-Linux");
			state.VmpFeatureEnabled = IsFeatureEnabled("VirtualMachinePlatform");
			if (!state.WslFeatureEnabled || !state.VmpFeatureEnabled)
				return Finish(state, SetupStateCode.FeaturesMissing, "The WSL2 and Virtual Machine Platform features are not both enabled.");
			if (IsRebootPending())
				return Finish(state, SetupStateCode.RebootRequired, "A reboot is pending before WSL2 can be used.");

			var distros = RunProcess("wsl.exe", "--list --quiet", null, Encoding.Unicode);
			state.DistroName = distros.Success
				? distros.Output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim('\0', ' ')).FirstOrDefault(d => d.StartsWith("Ubuntu", StringComparison.OrdinalIgnoreCase))
				: null;
			if (state.DistroName == null)
				return Finish(state, SetupStateCode.UbuntuMissing, "No Ubuntu distribution is installed in WSL.");
			if (!RunProcess("wsl.exe", $"-d {state.DistroName} -- true", null, null).Success)
				return Finish(state, SetupStateCode.DistroMissing, $"{state.DistroName} is registered in WSL but does not start.");

			state.DockerInstalled = RunProcess("wsl.exe", $"-d {state.DistroName} -- which dockerd", null, null).Success;
			if (!state.DockerInstalled)
				return Finish(state, SetupStateCode.DockerEngineMissing, $"Docker Engine is not installed in {state.DistroName}.");

			ProbeDocker(state, WslDockerEndpoint, "Docker Engine in " + state.DistroName);
			return state.DockerReachable
				? Finish(state, SetupStateCode.Ready, $"Docker Engine answers on {WslDockerEndpoint}.")
				: Finish(state, SetupStateCode.DockerEngineDaemonDown, $"Docker Engine is installed in {state.DistroName} but does not answer on {WslDockerEndpoint}.");
		}

		public static ActionResult StopExistingWindowsDocker()
		{
			var stop = RunProcess("sc.exe", "stop docker", null, null);
			var disable = RunProcess("sc.exe", "config docker start= disabled", null, null);
			return new ActionResult
			{
				Success = disable.Success,
				Output = stop.Output + disable.Output,
				ErrorMessage = disable.ErrorMessage,
			};
		}

		public static ActionResult InstallWslAndDistro(string distroName, IProgress<string> progress)
		{
			return RunProcess("wsl.exe", $"--install -d {distroName} --no-launch", progress, Encoding.Unicode);
		}

		public static ActionResult RebootServer(int delaySeconds)
		{
			return RunProcess("shutdown.exe", $"/r /t {delaySeconds}", null, null);
		}

		/// <summary>
		/// Installs docker-ce from Docker's apt repository inside the distro (as root), turns on systemd
		/// in WSL, and has dockerd listen on tcp://127.0.0.1:2375 besides its socket.
		/// </summary>
		public static ActionResult InstallDockerEngine(string distroName, IProgress<string> progress)
		{
			const string script =
				"set -e; export DEBIAN_FRONTEND=noninteractive; " +
				"apt-get update; apt-get install -y ca-certificates curl; " +
				"install -m 0755 -d /etc/apt/keyrings; " +
				"curl -fsSL https://download.docker.com/linux/ubuntu/gpg -o /etc/apt/keyrings/docker.asc; " +
				"echo \"deb [arch=$(dpkg --print-architecture) signed-by=/etc/apt/keyrings/docker.asc] https://download.docker.com/linux/ubuntu $(. /etc/os-release && echo $VERSION_CODENAME) stable\" > /etc/apt/sources.list.d/docker.list; " +
				"apt-get update; apt-get install -y docker-ce docker-ce-cli containerd.io; " +
				"printf '[boot]\\nsystemd=true\\n' > /etc/wsl.conf; " +
				"mkdir -p /etc/systemd/system/docker.service.d; " +
				"printf '[Service]\\nExecStart=\\nExecStart=/usr/bin/dockerd -H fd:// -H tcp://127.0.0.1:2375 --containerd=/run/containerd/containerd.sock\\n' > /etc/systemd/system/docker.service.d/override.conf; " +
				"systemctl daemon-reload || true; systemctl enable docker || true; systemctl restart docker || true";
			var result = RunProcess("wsl.exe", $"-d {distroName} -u root -- bash -c \"{script.Replace("\"", "\\\"")}\"", progress, null);
			if (result.Success)
				RunProcess("wsl.exe", "--shutdown", progress, null);
			return result;
		}

		private static ServerState Finish(ServerState state, SetupStateCode code, string message)
		{
			state.Code = code;
			state.Message = message;
			Log.Information($"Docker setup state: {code} - {message}");
			return state;
		}

		private static HostKind DetectHostKind()
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return HostKind.Other;

			using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
			{
				var installationType = key?.GetValue("InstallationType") as string;
				return string.Equals(installationType, "Client", StringComparison.OrdinalIgnoreCase) ? HostKind.Windows10Or11 : HostKind.WindowsServer;
			}
		}

		/// <summary>Pings the engine at the endpoint (5 seconds at most) and names it by its version.</summary>
		private static void ProbeDocker(ServerState state, string endpoint, string provider)
		{
			try
			{
				using (var docker = new DockerService(endpoint))
				using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
				{
					state.DockerReachable = docker.IsDaemonAvailableAsync(timeout.Token).GetAwaiter().GetResult();
					if (state.DockerReachable)
					{
						var version = docker.GetVersionAsync(timeout.Token).GetAwaiter().GetResult();
						state.DockerProvider = $"{provider} {version?.Version}".Trim();
					}
				}
			}
			catch (Exception exception)
			{
				Log.Warning($"DockerSetupHelper: {endpoint} does not answer: {exception.Message}");
				state.DockerReachable = false;
			}
		}

		private static bool IsWindowsDockerServiceRunning()
		{
			try
			{
				using (var service = new ServiceController("docker"))
				{
					return service.Status == ServiceControllerStatus.Running;
				}
			}
			catch (InvalidOperationException)
			{
				// No service of that name.
				return false;
			}
		}

		private static bool QueryWmiFlag(string query, string property)
		{
			try
			{
				using (var searcher = new ManagementObjectSearcher(query))
				{
					return searcher.Get().Cast<ManagementBaseObject>().Any(o => o[property] is bool flag && flag);
				}
			}
			catch (Exception exception)
			{
				Log.Warning($"DockerSetupHelper: {query} failed: {exception.Message}");
				return false;
			}
		}

		private static bool IsFeatureEnabled(string featureName)
		{
			var result = RunProcess("dism.exe", $"/online /get-featureinfo /featurename:{featureName} /English", null, null);
			return result.Success && result.Output.Split('\n').Any(l => l.Trim().Equals("State : Enabled", StringComparison.OrdinalIgnoreCase));
		}

		private static bool IsRebootPending()
		{
			using (var servicing = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"))
			using (var update = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
			{
				return servicing != null || update != null;
			}
		}

		/// <summary>
		/// Runs a program and gathers its output, passing each line to progress as it comes. A program that
		/// cannot be started (not on this host) or exits non-zero is a failure with a plain message.
		/// </summary>
		private static ActionResult RunProcess(string fileName, string arguments, IProgress<string> progress, Encoding encoding)
		{
			var output = new StringBuilder();
			var startInfo = new ProcessStartInfo(fileName, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			if (encoding != null)
			{
				startInfo.StandardOutputEncoding = encoding;
				startInfo.StandardErrorEncoding = encoding;
			}

			try
			{
				using (var process = new Process { StartInfo = startInfo })
				{
					DataReceivedEventHandler onLine = (sender, e) =>
					{
						if (e.Data == null) return;
						var line = e.Data.Replace("\0", string.Empty);
						lock (output) output.AppendLine(line);
						progress?.Report(line);
					};
					process.OutputDataReceived += onLine;
					process.ErrorDataReceived += onLine;
					process.Start();
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					process.WaitForExit();
					return new ActionResult
					{
						Success = process.ExitCode == 0,
						Output = output.ToString(),
						ErrorMessage = process.ExitCode == 0 ? null : $"{fileName} {arguments} ended with exit code {process.ExitCode}.",
					};
				}
			}
			catch (Win32Exception exception)
			{
				var message = $"{fileName} could not be started on this host: {exception.Message}";
				Log.Warning("DockerSetupHelper: " + message);
				return new ActionResult { Success = false, Output = output.ToString(), ErrorMessage = message };
			}
		}
	}
}
