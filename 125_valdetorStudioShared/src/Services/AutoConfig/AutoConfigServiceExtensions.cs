using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Shared.Services.AutoConfig.Steps;

namespace valdetor.Studio.Shared.Services.AutoConfig;

/// <summary>
/// Extension methods for registering auto-configuration services.
/// </summary>
public static class AutoConfigServiceExtensions
{
	/// <summary>
	/// Registers all auto-configuration services with the dependency injection container.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The service collection for chaining.</returns>
	public static IServiceCollection AddAutoConfigServices(this IServiceCollection services)
	{
		// Register individual configuration steps in execution order
		services.AddScoped<IAutoConfigStep, CaseClosureAutoConfig>();
		services.AddScoped<IAutoConfigStep, ActivityCostsAutoConfig>();
		services.AddScoped<IAutoConfigStep, ActivityColorsAutoConfig>();
		services.AddScoped<IAutoConfigStep, WorkingCalendarAutoConfig>();
		services.AddScoped<IAutoConfigStep, ExpectedOrderAutoConfig>();
		services.AddScoped<IAutoConfigStep, PerformanceAutoConfig>();
		services.AddScoped<IAutoConfigStep, FreezeTimeAutoConfig>();

		// Register the orchestrator
		services.AddScoped<AutoConfigOrchestrator>();

		return services;
	}
}
