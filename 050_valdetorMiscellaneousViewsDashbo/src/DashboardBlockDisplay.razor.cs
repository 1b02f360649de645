/*
 * Shows a dashboard block's output inside a display panel chosen by the block's data selector. On
 * initialization the component subscribes to the block's execution event and calls SetData.
 * SetData casts the block, asks the panel factory for a panel of the selector's default type, and
 * copies the block's title, description, default sizes, block id and selector-specific options
 * onto it. It then calls GeneratePanel, which stores in BlockDisplay either a fragment that
 * renders the panel's display component with the output data or a message div. BuildRenderTree
 * writes that fragment, or a message naming the block when no panel type is available.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Types;
using valdetor.Studio.DashboardComponents.Display;
using System;
using System.Collections.Generic;

namespace valdetor.MiscellaneousViews.Dashboard
{
    public class DashboardBlockDisplay : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// Reassigned from ExistingBlock with an "as" cast on every SetData run.
        /// </summary>
        public DashboardBlock DashboardBlock { get; set; }
        /// <summary>
        /// Built by GeneratePanel; it keeps its earlier value when SetData skips panel creation.
        /// </summary>
        public RenderFragment BlockDisplay { get; set; }

        public DashboardPanelBase DashboardPanel { get; set; }

        /// <summary>
        /// Keys are panel Id strings, filled by the reference capture in GeneratePanel.
        /// </summary>
        private Dictionary<string, DisplayDashboardComponentBase> ComponentRefs = new Dictionary<string, DisplayDashboardComponentBase>();

        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // Rebuilds the panel each time the block executes; Dispose removes the handler.
                    ExistingBlock.ExecutedEvent += this.OnBlockExecuted;
                }

                this.SetData();
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        /// <summary>
        /// Reruns all of SetData, so each execution yields a new panel object with a new Id.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            this.SetData();
        }

        /// <summary>
        /// Removing the same method group detaches this instance, so the block stops calling
        /// SetData on a disposed component.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= this.OnBlockExecuted;
        }

        private void SetData()
        {
            try
            {
                DashboardBlock = ExistingBlock as DashboardBlock;

                // The same check appears in BuildRenderTree; when it fails, DashboardPanel and
                // BlockDisplay stay unchanged and the render shows the "Cannot load" message
                // instead.
                if (DashboardBlock.DataSelector != null && !string.IsNullOrEmpty(DashboardBlock.DataSelector.DefaultPanelType))
                {
                    DashboardPanel = DashboardPanelFactory.Instance.CreateDashboardPanel(DashboardBlock.DataSelector.DefaultPanelType);
                    // A fresh Guid each run means ComponentRefs gets a new key after every
                    // execution.
                    DashboardPanel.Id = Guid.NewGuid();
                    DashboardPanel.Title = DashboardBlock.Title;
                    DashboardPanel.Description = DashboardBlock.Description;
                    DashboardPanel.SizeX = DashboardPanel.DefaultSizeX;
                    DashboardPanel.SizeY = DashboardPanel.DefaultSizeY;
                    DashboardPanel.InputBlockId = DashboardBlock.BlockId;
                    // The three casts run in sequence, and any matching type replaces
                    // ExtraOptions; if none match, the factory's initial ExtraOptions is kept.
                    var selectorSingleValue = DashboardBlock.DataSelector as SelectorSingleValue;
                    if (selectorSingleValue != null)
                    {
                        DashboardPanel.ExtraOptions = new Dictionary<string, dynamic>() { { "FormatText", selectorSingleValue?.FormatText} };
                    }

                    var selectorSingleValueFromLabel = DashboardBlock.DataSelector as SelectorSingleValueFromLabel;
                    if (selectorSingleValueFromLabel != null)
                    {
                        DashboardPanel.ExtraOptions = new Dictionary<string, dynamic>() { { "FormatText", selectorSingleValueFromLabel?.FormatText } };
                    }

                    var selectorMultiColumns = DashboardBlock.DataSelector as SelectorMultiColumns;
                    if (selectorMultiColumns != null)
                    {
                        // Multi-column selectors also pass PanelDataReversed under "Reversed".
                        DashboardPanel.ExtraOptions = new Dictionary<string, dynamic>() { { "FormatText", selectorMultiColumns?.FormatText }, { "Reversed", selectorMultiColumns?.PanelDataReversed } };
                    }

                    GeneratePanel();
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        public void GeneratePanel()
        {
            try
            {
                // Both Output and its OutputValue must be present; otherwise the error-message
                // fragment is stored.
                if (DashboardBlock.Output != null && DashboardBlock.Output.OutputValue != null)
                {
                    // The panel decides whether this output shape fits its display component.
                    if (DashboardPanel.IsDataValid(DashboardBlock.Output.OutputValue))
                    {
                        // The lambda reads DashboardBlock and DashboardPanel when it renders, not
                        // when it is created, so it picks up the latest values those properties
                        // hold.
                        BlockDisplay = builder =>
                        {
                            // Attribute names must match parameters on the component type returned
                            // by the panel.
                            builder.OpenComponent(0, DashboardPanel.GetDisplayComponentType());
                            builder.AddAttribute(1, "Description", DashboardPanel.Description);
                            builder.AddAttribute(2, "Data", DashboardBlock.Output.OutputValue);
                            builder.AddAttribute(3, "DashboardBlock", DashboardBlock);
                            builder.AddAttribute(4, "ExtraOptions", (Dictionary<string, dynamic>)DashboardPanel.ExtraOptions);
                            builder.AddAttribute(5, "TenantId", TenantId);

                            // Runs after the child component instance exists and stores it under
                            // the current panel's Id.
                            builder.AddComponentReferenceCapture(6, (reff) => {
                                ComponentRefs[DashboardPanel.Id.ToString()] = (DisplayDashboardComponentBase)reff;
                            });


                            builder.CloseComponent();
                        };

                    }
                    else
                    {
                        BlockDisplay = builder =>
                        {
                            builder.OpenElement(0, "div");
                            builder.AddContent(1, "Invalid Data.");
                            builder.CloseElement();
                        };
                    }
                }
                else
                {
                    BlockDisplay = builder =>
                    {
                        builder.OpenElement(0, "div");
                        builder.AddContent(1, "Component has encountered an error loading. Refresh, if error still occurs please contact support.");
                        builder.CloseElement();
                    };
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        /// <summary>
        /// Renders nothing at all while DashboardBlock is null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (DashboardBlock != null)
            {
                if (DashboardBlock.DataSelector != null && !String.IsNullOrEmpty(DashboardBlock.DataSelector.DefaultPanelType))
                {
                    __builder.AddContent(0, BlockDisplay);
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
}
