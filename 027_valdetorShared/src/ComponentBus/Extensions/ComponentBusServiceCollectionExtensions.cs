using Microsoft.Extensions.DependencyInjection;

namespace valdetor.ComponentBus.Extensions;

public static class ComponentBusServiceCollectionExtensions
{
    /// <summary>
    /// Registers the buses: one <see cref="ISessionBus"/> per scope (a Blazor circuit, i.e. one user
    /// session) and one <see cref="IServerBus"/> for the whole server.
    /// </summary>
    public static IServiceCollection AddComponentBus(this IServiceCollection services)
    {
        services.AddScoped<ISessionBus, ComponentBus>();
        services.AddSingleton<IServerBus, ComponentBus>();
        return services;
    }
}
