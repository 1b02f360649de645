/*
 * Registers DatasourceService as the scoped implementation of IDatasourceService, so each
 * dependency injection scope gets its own instance.
 */
using Microsoft.Extensions.DependencyInjection;
using valdetor.Gateway.Models;

namespace valdetor.Studio.Optimus
{
    public static class OptimusServiceCollectionExtensions
    {
        public static IServiceCollection AddOptimusServices(this IServiceCollection services)
        {
            services.AddScoped<IDatasourceService, DatasourceService>();
            return services;
        }
    }
}
