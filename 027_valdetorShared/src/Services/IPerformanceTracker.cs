using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace valdetor.Shared.Services
{
    /// <summary>
    /// Interface for performance monitoring services
    /// </summary>
    public interface IPerformanceTracker
    {
        /// <summary>
        /// Starts tracking performance for a specific component
        /// </summary>
        /// <param name="component">The component being tracked</param>
        /// <param name="componentName">The name of the component for identification</param>
        /// <returns>Task representing the async operation</returns>
        Task StartTracking(ComponentBase component, string componentName);

        /// <summary>
        /// Ends tracking performance for a specific component
        /// </summary>
        /// <param name="component">The component being tracked</param>
        /// <returns>Task representing the async operation</returns>
        Task EndTracking(ComponentBase component);
    }
}
