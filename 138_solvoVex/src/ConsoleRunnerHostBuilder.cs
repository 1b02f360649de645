/*
 * Builds a generic host with default configuration, an empty app-configuration hook and one hosted
 * service, a CyraNexHostedService created by a factory instead of resolved by the container.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace solvoVex
{
    public static class ConsoleRunnerHostBuilder
    {
		public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((context, config) =>
                {
                })
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService(sp => new CyraNexHostedService());
                });
	}
}
