using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The editor's side of its DatasetOperatorEditorWrapper: the editor keeps the wrapper's
    /// Operator and Settings up to date; NotifyParent hands the wrapper a block made from them, or
    /// the validation errors.
    /// </summary>
    public abstract partial class ValdetorDatasetOperatorEditorBase
    {
        [Parameter] public DatasetOperatorEditorWrapper DatasetOperatorEditorWrapper { get; set; }

        /// <summary>
        /// Called by the wrapper (in its advanced view) to report the block as valid without the
        /// editor's own checks.
        /// </summary>
        public void OnNotifyParent(bool success) => NotifyParent(success);

        protected virtual void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    var block = new EnrichmentBlock(DatasetOperatorEditorWrapper.Operator);
                    // Settings typed in the advanced view win over the editor's operator.
                    if (!string.IsNullOrEmpty(DatasetOperatorEditorWrapper.Settings))
                        block.Operator.LoadSettingsFromText(DatasetOperatorEditorWrapper.Settings);
                    DatasetOperatorEditorWrapper.SetValidBlock(block);
                }
                else
                {
                    DatasetOperatorEditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public async Task AutoGenerateTitle() => await DatasetOperatorEditorWrapper.AutoUpdateTitle();

        /// <summary>
        /// Shows the error in place of the editor.
        /// </summary>
        protected void RaiseException(Exception exception) => DatasetOperatorEditorWrapper?.ShowErrorComponent(exception?.Message, exception);

        /// <summary>
        /// Runs work on the thread pool, so the first render can show a loading state. A failure is
        /// shown through RaiseException; either way done runs and the editor re-renders.
        /// </summary>
        protected void RunOffRenderThread(Action work, Action done)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    await InvokeAsync(() => RaiseException(ex));
                }
                done();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            });
        }

        /// <summary>
        /// As RaiseException, naming the method that failed in the message.
        /// </summary>
        protected void RaiseException(Exception exception, string file, string method) => DatasetOperatorEditorWrapper?.ShowErrorComponent($"{method}: {exception?.Message}", exception);
    }
}
