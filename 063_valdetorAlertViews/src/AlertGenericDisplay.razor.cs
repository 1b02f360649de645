/*
 * Shows the current result of an alert block and lets the user change its importance score. On
 * initialization it subscribes to the block's ExecutedEvent and fills in the display once. Each
 * time the event fires, SetData rebuilds the message text and score values, and the component
 * re-renders. Dispose removes the subscription. The slider handler writes the new score back to
 * the block, turns the block off at zero or below, re-renders, and passes the block to OnUpdate.
 * Exceptions go to RaiseException instead of escaping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;

namespace valdetor.AlertViews
{
    public partial class AlertGenericDisplay : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// Block instance of AlertBlock used to show alerts in html format.
        /// </summary>
        public AlertBlock Block { get; set; }

        /// <summary>
        /// Message to show for when alert block never ran.
        /// </summary>
        public string AlertMessage { get; set; }

        /// <summary>
        /// Message to show below the alert message.
        /// </summary>
        public string AlertSubMessage { get; set; }

        /// <summary>
        /// Handles loading up of UI object for blocks and loading data from ExistingBlock.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // This subscription is paired with the unsubscribe in Dispose. Without that
                    // pairing, the block's event would keep a reference to the disposed component
                    // and keep calling into it.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;

                    // Filling the data straight away means the view shows the block's existing
                    // result before any later execution.
                    SetData();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
            // The event is raised outside the component's render cycle, so StateHasChanged is
            // queued through InvokeAsync. The returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        private void SetData()
        {
            try
            {
                // A null ExistingBlock throws on the next check. A non-null block that is not an
                // AlertBlock leaves Block unchanged, so the check below throws only if Block was
                // never set.
                if (ExistingBlock is AlertBlock block)
                {
                    Block = block;
                }
                else
                {
                    ArgumentNullException.ThrowIfNull(ExistingBlock, nameof(ExistingBlock));
                }

                ArgumentNullException.ThrowIfNull(Block, nameof(Block));

                if (Block.HasError)
                {
                    AlertMessage = "Alert error: " + Block.ErrorMessage;
                    AlertSubMessage = string.Empty;
                }
                else
                {
                    // If there is no error and Output is null, both messages keep whatever values
                    // they already had.
                    if (Block.Output != null)
                    {
                        if (Block.Output.AlertTriggered)
                        {
                            AlertMessage = string.Empty;
                            AlertSubMessage = "Alert System Text: " + Block.Output.AlertSystemText;
                        }
                        else
                        {
                            AlertMessage = "No Alerts has been triggered.";
                            AlertSubMessage = string.Empty;
                        }
                    }

                    // A missing score is treated as 0. For example, a null ImportanceScore puts
                    // the slider at 0.
                    importanceScore = Block.ImportanceScore ?? 0;
                    defaultImportanceScore = Block.ImportanceScoreDefault ?? 0;
                }
            }
            catch (Exception e)
            { 
                RaiseException(e);
            }
        }

        private double importanceScore { get; set; }

        private double defaultImportanceScore { get; set; }

        private async Task HandleOnAlertSliderChanged(double args)
        {
            try
            {
                if (ExistingBlock != null)
                {
                    importanceScore = args;
                    // The cast truncates the value, so 45.7 is stored on the block as 45 while the
                    // slider keeps 45.7. A score of 0 or less disables the block.
                    ExistingBlock.ImportanceScore = (int)args;
                    ExistingBlock.Disabled = ExistingBlock.ImportanceScore <= 0;

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    // OnUpdate receives the block only after its score and Disabled flag are
                    // updated and the component has re-rendered.
                    await OnUpdate.InvokeAsync(ExistingBlock);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
    }
}
