/*
 * Edits a FreezeLogTime operator with a single date input. The component takes the operator from
 * the wrapper, or creates a new one if the wrapper holds none of that type. Each valid date the
 * user picks is written into the operator. The operator and its serialized settings are then
 * stored back on the wrapper, and the title is regenerated. In Add mode, initialization stamps the
 * freeze time with the current local time. Validation runs no field checks.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.CleanUp.DateTime.FreezeLogTime
{
    public class FreezeLogTimeEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The FreezeLogTime object being edited
        /// </summary>
        private Engine.Enrichment.FreezeLogTime Operator { get; set; }

        /// <summary>
        /// Lifecycle which is called when the element is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // SetOperator has to run first, because SetDefaultValuesOnInitialized writes to
                // this.Operator and would hit a null reference without it.
                this.SetOperator(DatasetOperatorEditorWrapper.Operator);
                this.SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // Only a newly added operator gets a default freeze time; an edited operator keeps its
            // stored value.
            if (this.DatasetOperatorEditorWrapper.SettingsViewState == ESettingsViewState.Add)
            {
                // DateTime.Now includes the time of day, but the input below shows only the date
                // part.
                this.Operator.FreezeTime = System.DateTime.Now;
                this.DatasetOperatorEditorWrapper.Operator = this.Operator;
                this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // There are no field checks here, so the parent is told the settings are valid
                // whenever this call completes.
                this.NotifyParent(true);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetOperator(IEnrichmentOperator enrichmentOperator)
        {
            // The "as" cast yields null when the wrapper holds no operator or one of another type,
            // and both cases fall through to a fresh operator.
            this.Operator = enrichmentOperator as Engine.Enrichment.FreezeLogTime;
            if (this.Operator == null)
            {
                this.Operator = new Engine.Enrichment.FreezeLogTime();
                // This branch stores only the default settings text. The wrapper's Operator is
                // assigned later, in Add mode or after a date change.
                this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
            }
        }

        private async Task HandleOnDateChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // A cleared date input sends an empty string, which fails to parse and leaves
                    // the operator unchanged. A parsed date-only value has a midnight time, so any
                    // time of day set earlier is dropped.
                    if (System.DateTime.TryParse(args.Value?.ToString(), out System.DateTime args_DateValue))
                    {
                        this.Operator.FreezeTime = args_DateValue;
                        this.DatasetOperatorEditorWrapper.Operator = this.Operator;
                        this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
                        // The title is regenerated after the settings are saved, so it reflects
                        // the new date.
                        await this.AutoGenerateTitle();
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This guard renders nothing when initialization failed before an operator was set.
            if (this.Operator == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"startDate\">Date</label>");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "date");
            builder.AddAttribute(4, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(5, "id", "startDate");
            builder.AddAttribute(6, "placeholder", "Enter Date");
            // HTML date inputs only accept values in the yyyy-MM-dd form, so the time of day is
            // not shown.
            builder.AddAttribute(7, "value", this.Operator.FreezeTime.ToString("yyyy-MM-dd"));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnDateChanged));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
