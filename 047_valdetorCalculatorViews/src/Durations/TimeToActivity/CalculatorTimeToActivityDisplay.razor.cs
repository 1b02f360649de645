/*
 * Renders a time-to-activity calculator block as its description followed by the shared duration
 * statistics view, and passes the block down to CommonDurationsDisplay. That child subscribes to
 * the block's executions itself, so this component keeps no data and its OnInitialized and Dispose
 * do nothing.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.Durations.TimeToActivity
{
    /// <summary>
    /// Display Time To Activity.
    /// </summary>
    public class CalculatorTimeToActivityDisplay : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// Get called on load.
        /// </summary>
        protected override void OnInitialized()
        {
        }
        /// <summary>
        /// Forwards exceptions reported by the child through RaiseException.
        /// </summary>
        void HandleOnDisplayException(Exception ex)
        {
            this.RaiseException(ex);
        }

        /// <summary>
        /// IDispose Implementation.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Render the description and the duration statistics.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing at all is rendered until a block is available.
            if (ExistingBlock != null)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddAttribute(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();
                builder.OpenComponent<CommonDurationsDisplay>(2);
                builder.AddAttribute(3, "Block", ExistingBlock);
                builder.AddAttribute(4, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnDisplayException));
                builder.CloseComponent();
            }
        }
    }
}
