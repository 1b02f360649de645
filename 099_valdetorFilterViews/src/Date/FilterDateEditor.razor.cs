/*
 * Hosts the date-filter settings control inside a filter editor and keeps a working FilterDate for
 * it. On the first render it builds that filter, blank or copied from the block being edited, then
 * sets Ready and re-renders so the child control appears. The child reports edits through
 * callbacks that replace the filter, and one of them also refreshes the automatic title.
 * Validation is delegated to the captured child instance. GetParameters separately turns a saved
 * block's date filter into labelled display values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using Microsoft.Extensions.Logging;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterPeriod;

namespace valdetor.FilterViews.Date
{
    public class FilterDateEditor : ValdetorFilterEditorBase
    {
        [Inject]
        private ILogger<FilterDateEditor> Log { get; set; }

        [Parameter]
        public bool DisableEndDate { get; set; }

        private FilterDate Filter { get; set; }

        private ValdetorFilterDate ValdetorFilterDate { get; set; }

        public bool Ready { private set; get; }

        /// <summary>
        /// Only the first render does work: the filter is built here rather than earlier, and Ready
        /// is set only after that, so BuildRenderTree has output nothing up to this point.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    this.SetDefaultValues(this.EditorWrapper.CaseView);
                    this.Ready = true;

                    // The short yield followed by StateHasChanged forces a second render, which
                    // now draws the child control because Ready is true.
                    await Task.Delay(1);
                    await this.InvokeAsync(new Action(this.StateHasChanged));
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Replaces the working filter with the child's value and then regenerates the title, so
        /// the title follows each reported change.
        /// </summary>
        private async Task SetFilterChanged(FilterDate filterDate)
        {
            this.Filter = filterDate;
            await this.AutoGenerateTitle();
        }

        /// <summary>
        /// Clears Ready while rebuilding; in Edit mode the six settings are copied from the
        /// existing block's filter into a new FilterDate rather than reusing that instance.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            try
            {
                this.Ready = false;
                this.Filter = new FilterDate();

                if (EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
                {
                    FilterDate existingFilter = (this.EditorWrapper.ExistingBlock as FilterBlock).Filter as FilterDate;
                    this.Filter.StartDateSelection = existingFilter.StartDateSelection;
                    this.Filter.EndDateSelection = existingFilter.EndDateSelection;
                    this.Filter.ActivityName = existingFilter.ActivityName;
                    this.Filter.AttributeName = existingFilter.AttributeName;
                    this.Filter.RemoveFilter = existingFilter.RemoveFilter;
                    this.Filter.FilterType = existingFilter.FilterType;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Errors are cleared first so repeated validation does not pile up old messages.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                this.ValidationErrorMessages.Clear();

                // Before the child has rendered no reference is captured, so no errors are added
                // and the parent is told the settings are valid.
                if (this.ValdetorFilterDate != null)
                {
                    this.ValidationErrorMessages.AddRange(this.ValdetorFilterDate.ValidateInputSettings().Result);
                }

                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Returns null for a non-null block that has no investigation or log, and for any block
        /// that is not a FilterBlock holding a FilterDate, including a null block.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            if (block != null)
            {
                if (block.Investigation == null || block.Investigation.Log == null)
                {
                    return null;
                }
            }

            var filter = (block as FilterBlock)?.Filter as FilterDate;
            if (filter != null)
            {
                // Dates are resolved against the block's output case view and formatted with the
                // invariant culture as abbreviated month, day without padding and four-digit year;
                // a date that resolves to null becomes a null value.
                var parameters = new Dictionary<string, object>
                {
                    { "Start Date", FilterDate.GetActualDate(filter.StartDateSelection, block.OutputCaseView)?.ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture) },
                    { "End Date", FilterDate.GetActualDate(filter.EndDateSelection, block.OutputCaseView)?.ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture) },
                    { "Filter Type", filter.FilterType.ToString() }
                };

                // Activity and attribute names are listed only when they are non-empty.
                if (!string.IsNullOrEmpty(filter.ActivityName))
                {
                    parameters.Add("Activity Name", filter.ActivityName);
                }

                if (!string.IsNullOrEmpty(filter.AttributeName))
                {
                    parameters.Add("Attribute Name", filter.AttributeName);
                }

                return parameters;
            }

            return null;
        }

        protected override IFilter GetFilter()
        {
            return this.Filter;
        }

        public override async Task AutoGenerateTitle()
        {
            // Does nothing unless automatic titles are on, a case view exists and ToEnglish
            // returns a title.
            if (this.EditorWrapper != null && this.EditorWrapper.AutoTitle)
            {
                var caseView = this.EditorWrapper.CaseView;
                if (caseView != null && this.Filter != null)
                {
                    var title = this.Filter.ToEnglish(caseView);
                    if (title != null)
                    {
                        await this.EditorWrapper.UpdateTitle(title);
                    }
                }
            }
        }

        private void HandleException(Exception ex)
        {
            this.RaiseException(ex);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until Ready and a filter both exist; the fixed sequence numbers 0 to
            // 9 let Blazor match each parameter across renders.
            if (this.Ready && this.Filter != null)
            {
                builder.OpenComponent<ValdetorFilterDate>(0);
                builder.AddComponentParameter(1, "CaseView", this.EditorWrapper.CaseView);
                builder.AddComponentParameter(2, "SettingsViewState", this.EditorWrapper.SettingsViewState);
                // OnValueChanged replaces the filter and refreshes the title, whereas
                // FilterChanged below only replaces the filter.
                builder.AddComponentParameter(3, "OnValueChanged", EventCallback.Factory.Create<FilterDate>(this, async (FilterDate x) => await this.SetFilterChanged(x)));
                builder.AddComponentParameter(4, "OnException", EventCallback.Factory.Create<Exception>(this, new Action<Exception>(this.HandleException)));
                builder.AddComponentParameter(5, "TenantId", (Guid?)this.EditorWrapper.TenantId);
                builder.AddComponentParameter(6, "DisableEndDate", this.DisableEndDate);
                builder.AddComponentParameter(7, "Filter", this.Filter);
                builder.AddComponentParameter(8, "FilterChanged", EventCallback.Factory.Create<FilterDate>(this, new Action<FilterDate>(value => this.Filter = value)));
                // Stores the rendered child so ValidateInputSettings can call its validation.
                builder.AddComponentReferenceCapture(9, value => this.ValdetorFilterDate = (ValdetorFilterDate)value);
                builder.CloseComponent();
            }
        }
    }
}
