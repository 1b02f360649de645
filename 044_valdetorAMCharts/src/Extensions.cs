using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Text;
using System.Threading.Tasks;

namespace valdetor.AMCharts
{
    public static class Extensions
    {
        /// <summary>
        /// Import a composite E/JS module.
        /// </summary>
        /// <typeparam name="T">The Razor component type.</typeparam>
        /// <param name="js">JSRuntime instance.</param>
        /// <returns>IJSObjectReference</returns>
        public static async ValueTask<IJSObjectReference> ComponentModule<T>(this IJSRuntime js) where T : ComponentBase
        {
            var componentType = typeof(T);
            var assemblyName = componentType.Assembly.GetName().Name;
            var componentName = componentType.FullName;

            if (string.IsNullOrEmpty(componentName) || string.IsNullOrEmpty(assemblyName))
            {
                throw new InvalidOperationException($"Cannot determine module path for type {componentType}");
            }

            // For composite Razor Class Libraries (RCLs), the path is /_content/{AssemblyName}/js/{ComponentName}.js
            var modulePath = new StringBuilder("./_content/valdetor/AMCharts/js/"); // add: _content
            // Strips the assembly name and its trailing dot, then turns namespace dots into
            // folders: valdetor.AMCharts.Components.Chart becomes Components/Chart. The full name
            // must begin with the assembly name followed by a dot.
            modulePath.Append(componentName!.Remove(0, assemblyName!.Length + 1).Replace(".", "/")); // remove: assembly name prefix & replace dots with slashes
            // Changing the query string gives browsers a new module URL instead of a cached one.
            modulePath.Append(".js?version=2024.11.07"); // add: .js?version=2024.11.07

            return await js.InvokeAsync<IJSObjectReference>(
                "import", modulePath.ToString()).AsTask();
        }
    }
}
