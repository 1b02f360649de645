/*
 * Renders a read-only view of a calculator block: when ExistingBlock is set, it shows the block's
 * description followed by a CommonDurationsDisplay for the same block. Exceptions reported by that
 * child are passed on through RaiseException.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.Model.Super;
using System;

namespace valdetor.CalculatorViews.Durations.TimeFromActivityToActivity
{
    public class CalculatorTimeFromActivityToActivityDisplay : ValdetorViewBase, IDisposable
    {
        protected override void OnInitialized()
        {
            var block = ExistingBlock;
        }

        private void HandleOnDisplayException(Exception ex)
        {
            RaiseException(ex);
        }

        public void Dispose()
        {
            return;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is rendered while ExistingBlock is null, so the component stays empty until
            // a block is supplied.
            if (ExistingBlock != null)
            {
                __builder.OpenComponent<BlockDescription>(0);
                __builder.AddComponentParameter(1, "Description", RuntimeHelpers.TypeCheck<string>(ExistingBlock.Description));
                __builder.CloseComponent();
                __builder.AddMarkupContent(2, "\r\n    ");
                __builder.OpenComponent<CommonDurationsDisplay>(3);
                __builder.AddComponentParameter(4, "Block", RuntimeHelpers.TypeCheck<BaseBlock>(ExistingBlock));
                // The child's OnException callback routes through HandleOnDisplayException, so
                // errors raised while displaying durations reach this view's own exception
                // handling.
                __builder.AddComponentParameter(5, "OnException", RuntimeHelpers.TypeCheck<EventCallback<Exception>>(EventCallback.Factory.Create<Exception>(this, HandleOnDisplayException)));
                __builder.CloseComponent();
            }
        }
    }
}
