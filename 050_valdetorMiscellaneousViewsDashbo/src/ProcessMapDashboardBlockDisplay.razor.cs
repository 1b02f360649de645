/*
 * Shows a dashboard block inside a process map view and keeps its data in step with the block's
 * executions. On initialization it subscribes to ExistingBlock's ExecutedEvent and calls SetData
 * to cast ExistingBlock to DashboardBlock. Each later execution repeats that cast, and Dispose
 * removes the handler. Rendering shows a "no longer exists" message when the cast gave null or no
 * DataSelector is set, and otherwise a fallback text naming the block's title.
 */
#pragma warning disable 1591

namespace valdetor.MiscellaneousViews.Dashboard
{
    using System;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.Extensions.Logging;
    using valdetor.BlockViews;
    using valdetor.Shared.Events;
    using Engine.Blocks;
    public partial class ProcessMapDashboardBlockDisplay : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// Set by SetData on initialization and after each execution; null whenever ExistingBlock
        /// is not a DashboardBlock.
        /// </summary>
        public DashboardBlock DashboardBlock { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (this.ExistingBlock != null)
                {
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }

                SetData();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        /// <summary>
        /// Detaches the handler added in OnInitialized, so block executions stop calling back into
        /// this component once it is gone.
        /// </summary>
        public void Dispose()
        {
            if (this.ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        private void SetData()
        {
            try
            {
                // The as cast yields null instead of throwing for any other block type, and
                // rendering treats that as a missing panel.
                this.DashboardBlock = this.ExistingBlock as DashboardBlock;
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private void HandleOnBeforeTakeAction()
        {
            // A missing InvestigationId is published as Guid.Empty.
            this.SessionBus.Publish(new CreateAnalysisTakeActionEvent { InvestigationId = this.InvestigationId ?? default(Guid) });
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (DashboardBlock == null || DashboardBlock.DataSelector == null)
            {
                __builder.AddMarkupContent(0, "<div class=\"tw-flex tw-h-full tw-w-full tw-items-center tw-justify-center\"><div class=\"tw-font-bold tw-text-secondary\">This panel no longer exists.</div></div>");
            }
            else
            {
                __builder.OpenElement(1, "div");
                __builder.AddContent(2, "Cannot load default panel type for, ");
                __builder.AddContent(3, DashboardBlock.Title);
                __builder.AddContent(4, ".");
                __builder.CloseElement();
            }
        }
    }
}
#pragma warning restore 1591
