using System;
using System.IO;
using System.Reflection;
using Microsoft.OpenApi.Models;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace valdetor.Studio.Api.Swagger;

/// <summary>
/// Provides Swagger/OpenAPI configuration extensions for valdetor Studio API
/// </summary>
public static class SwaggerExtensions
{
    /// <summary>
    /// Configures Swagger/OpenAPI documentation for the valdetor Studio API with comprehensive settings
    /// </summary>
    public static IServiceCollection ConfigurePublicApiSwagger(this IServiceCollection services)
    {
        // Schema ids use the full type name with "+" replaced by ".", so nested or same-named
        // types in different namespaces do not collide.
        services.AddSwaggerGen(options =>
        {
            // Basic API information
            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Version = "v1",
                Title = "cyraNex API",
                Description = "Comprehensive REST API for cyraNex - Business Intelligence and Process Mining Platform",
                Contact = new OpenApiContact
                {
                    Name = "cyraNex Support",
                    Email = "support@productvendor.example"
                },
                License = new OpenApiLicense
                {
                    Name = "Proprietary",
                    Url = new Uri("https://productvendor.example/license")
                }
            });

            // Use custom schema IDs to handle namespace conflicts
            options.CustomSchemaIds(type => type.FullName?.Replace("+", "."));

            // Include XML comments for documentation - only from our own assemblies
            var xmlFile = Assembly.GetEntryAssembly()?.GetName()?.Name + ".xml";
            // If the entry assembly is unknown the name is just ".xml", which normally does not
            // exist and is skipped.
            var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
            if (File.Exists(xmlPath))
                options.IncludeXmlComments(xmlPath);

            var executingAssemblyXmlFile = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
            var executingAssemblyXmlPath = Path.Combine(AppContext.BaseDirectory, executingAssemblyXmlFile);
            // The path comparison stops the same XML file from being loaded twice when this
            // assembly is the entry assembly.
            if (File.Exists(executingAssemblyXmlPath) && executingAssemblyXmlPath != xmlPath)
                options.IncludeXmlComments(executingAssemblyXmlPath);

            // Custom document filters
            options.DocumentFilter<PublicApiDocumentFilter>();

            // Security scheme configuration for API key authentication
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Description = "JWT Authorization header using the Bearer scheme. Example: \"Authorization: Bearer {token}\"",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Scheme = "bearer",
                BearerFormat = "JWT"
            });

            // Applies the Bearer scheme to every operation; the empty array means no scopes are
            // required.
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        // The Id must match the "Bearer" name given to AddSecurityDefinition, or
                        // the reference will not resolve.
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    new string[] {}
                }
            });

            // Enable detailed operation information
            options.EnableAnnotations();

            // Ensure return types are included in documentation
            options.OperationFilter<SwaggerDefaultValuesFilter>();
        });

        return services;
    }
}
