// Stand-in for the BlazorTemplater package, which no registry serves.
// Only what valdetor calls: register services (or a whole service provider), pick a layout, and render
// a Razor component with its parameters to an HTML string. Rendering is done by ASP.NET Core's own
// HtmlRenderer (Microsoft.AspNetCore.Components.Web); a layout wraps the component through LayoutView.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.HtmlRendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace BlazorTemplater
{
    public class Templater
    {
        private readonly ServiceCollection services = new();
        private IServiceProvider? outerProvider;
        private Type? layoutType;

        /// <summary>Services not registered here are asked of this provider.</summary>
        public void AddServiceProvider(IServiceProvider serviceProvider)
        {
            outerProvider = serviceProvider;
        }

        public void AddService<TContract, TImplementation>(TImplementation implementation) where TImplementation : TContract
        {
            services.AddSingleton(typeof(TContract), implementation!);
        }

        public void AddService<TImplementation>(TImplementation implementation)
        {
            services.AddSingleton(typeof(TImplementation), implementation!);
        }

        public void UseLayout<TLayout>() where TLayout : LayoutComponentBase
        {
            UseLayout(typeof(TLayout));
        }

        public void UseLayout(Type layoutType)
        {
            if (!typeof(LayoutComponentBase).IsAssignableFrom(layoutType))
            {
                throw new ArgumentException($"Type {layoutType.Name} is not a layout component.", nameof(layoutType));
            }
            this.layoutType = layoutType;
        }

        public string RenderComponent<TComponent>(IDictionary<string, object>? parameters = null) where TComponent : IComponent
        {
            var own = services.BuildServiceProvider();
            IServiceProvider provider = outerProvider == null ? own : new ChainedProvider(own, outerProvider);
            var loggerFactory = provider.GetService<ILoggerFactory>() ?? NullLoggerFactory.Instance;
            using var renderer = new HtmlRenderer(provider, loggerFactory);

            var componentParameters = parameters == null
                ? new Dictionary<string, object?>()
                : new Dictionary<string, object?>(parameters!);

            return renderer.Dispatcher.InvokeAsync(async () =>
            {
                HtmlRootComponent root;
                if (layoutType == null)
                {
                    root = await renderer.RenderComponentAsync<TComponent>(ParameterView.FromDictionary(componentParameters));
                }
                else
                {
                    RenderFragment body = builder =>
                    {
                        builder.OpenComponent<TComponent>(0);
                        var seq = 1;
                        foreach (var pair in componentParameters)
                        {
                            builder.AddComponentParameter(seq++, pair.Key, pair.Value);
                        }
                        builder.CloseComponent();
                    };
                    root = await renderer.RenderComponentAsync<LayoutView>(ParameterView.FromDictionary(new Dictionary<string, object?>
                    {
                        [nameof(LayoutView.Layout)] = layoutType,
                        [nameof(LayoutView.ChildContent)] = body
                    }));
                }
                return root.ToHtmlString();
            }).GetAwaiter().GetResult();
        }

        private sealed class ChainedProvider : IServiceProvider
        {
            private readonly IServiceProvider first;
            private readonly IServiceProvider second;

            public ChainedProvider(IServiceProvider first, IServiceProvider second)
            {
                this.first = first;
                this.second = second;
            }

            public object? GetService(Type serviceType) => first.GetService(serviceType) ?? second.GetService(serviceType);
        }
    }
}
