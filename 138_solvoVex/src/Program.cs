/*
 * Entry point that starts logging first, then builds the host: with --console it uses the plain
 * builder, otherwise it moves the current directory to the executable's folder and adds Windows
 * service integration. Run blocks until the host shuts down, and any exception, including a failed
 * start, is logged instead of rethrown.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.SecretsVault;
using valdetor.SuperLogging;
using Microsoft.Extensions.Configuration;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;

namespace solvoVex
{
	/// <summary>
	/// Program Class - Entry point of the service
	/// </summary>
	public class Program
	{
		private static void Main(string[] args)
		{
			// Logging initialization should go first always
			ValdetorLogHelper.InitializeStandardLogging("solvoVex");
			Log.Information("Started - solvoVex");

			try
			{
				IHostBuilder hostBuilder;

				// Contains needs an exact, case-sensitive match, so "--Console" takes the service
				// path.
				if (args.Contains("--console"))
				{
					hostBuilder = ConsoleRunnerHostBuilder.CreateHostBuilder(args);
				}
				else
				{
					// Each null check logs and returns, ending the process without building the
					// host.
					var mainModule = Process.GetCurrentProcess().MainModule;
					if (mainModule == null)
					{
						Log.Error("mainModule == null");
						return;
					}
					var pathToExe = Process.GetCurrentProcess().MainModule?.FileName;
					if (pathToExe == null)
					{
						Log.Error("pathToExe == null");
						return;
					}
					var pathToContentRoot = Path.GetDirectoryName(pathToExe);
					if (pathToContentRoot == null)
					{
						Log.Error("pathToContentRoot == null");
						return;
					}
					Directory.SetCurrentDirectory(pathToContentRoot);

					hostBuilder = ConsoleRunnerHostBuilder.CreateHostBuilder(args).UseWindowsService();
				}

				var host = hostBuilder.Build();
				host.Run();

			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);
			}
		}

	}
}
