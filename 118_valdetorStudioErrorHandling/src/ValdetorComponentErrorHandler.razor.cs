using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.ErrorHandling
{
    /// <summary>
    /// Runtime support for the ValdetorComponentErrorHandler Razor component
    /// </summary>
    public partial class ValdetorComponentErrorHandler : ComponentBase
    {
        /// <summary>
        /// Content guarded by the error boundary
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Name of the guarded component, shown when an error occurs
        /// </summary>
        [Parameter]
        public string ComponentName { get; set; }

        /// <summary>
        /// Gets the name of the component
        /// </summary>
        /// <returns>The component's name</returns>
        public string GetComponentName() => ComponentName;

        /// <summary>
        /// Wraps the child content in an ErrorBoundary so an exception thrown while rendering it
        /// replaces only this section with the error markup below.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            // Sequence numbers must stay unique and constant per call site so the diff can match
            // frames across renders; 2 is used inside RenderChildContent.
            builder.AddAttribute(1, nameof(ErrorBoundary.ChildContent), (RenderFragment)RenderChildContent);
            builder.AddAttribute(3, nameof(ErrorBoundary.ErrorContent), (RenderFragment<Exception>)RenderErrorContent);
            builder.CloseComponent();
        }

        private void RenderChildContent(RenderTreeBuilder builder)
        {
            builder.AddContent(2, ChildContent);
        }

        private RenderFragment RenderErrorContent(Exception exception) => builder =>
        {
            builder.OpenElement(4, "h1");
            builder.AddAttribute(5, "class", "text-danger");
            builder.AddContent(6, "Component Error: ");
            // A null ComponentName falls back to an empty string, leaving only the "Component
            // Error: " prefix.
            builder.AddContent(7, GetComponentName() ?? string.Empty);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            builder.AddMarkupContent(9, "<h2 class=\"text-danger\">An error occurred while processing your request.</h2>\r\n        ");
            builder.OpenElement(10, "h3");
            // Shows the raw exception message to the user.
            builder.AddContent(11, exception.Message);
            builder.CloseElement();
        };
    }
}
