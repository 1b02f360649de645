/*
 * Edits an attribute filter by holding a working FilterAttribute, starting blank or copied from
 * the existing block in edit mode, and rendering a ValdetorFilterAttribute child bound to it. The
 * child sends back a replacement filter, value-change notices that regenerate the title, and
 * exceptions, and a captured reference to it lets validation pull in the child's own messages.
 * ValidateInputSettings adds a Between range check and reports pass or fail to the parent.
 * GetParameters turns a saved filter block into labelled display values, and AutoGenerateTitle
 * prefers the filter's English description over a generated title.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using FilterAttribute = valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute;
using ValdetorFilterAttribute = valdetor.Studio.Blazor.FilterAndCalculatorComponents.FilterAttribute.ValdetorFilterAttribute;

namespace valdetor.FilterViews.Attribute.Attribute
{
    public class FilterAttributeEditor : ValdetorFilterEditorBase
    {
        [Inject]
        private ILogger<FilterAttributeEditor> Log { get; set; }

        /// <summary>
        /// Working filter that the child edits. It is null until OnInitialized runs, so
        /// BuildRenderTree renders nothing before then.
        /// </summary>
        public FilterAttribute Filter { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree and null until the child first renders,
        /// in which case validation skips the child's checks.
        /// </summary>
        private ValdetorFilterAttribute ValdetorFilterAttribute { get; set; }
       

        protected override void OnInitialized()
        {
            try
            {
                // Errors from setup are passed to RaiseException with this method's name instead
                // of escaping the lifecycle method.
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                this.RaiseException(ex, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\Components\\valdetor.FilterViews\\valdetor.FilterViews\\Attribute\\Attribute\\FilterAttributeEditor.razor.cs", "OnInitialized");
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A new object is always created, and in edit mode the block's values are copied onto
            // it field by field. CompareArray is copied as a reference, so the array itself stays
            // shared with the block's filter.
            Filter = new FilterAttribute();

            // Only edit mode copies values; any other state keeps the defaults of a new
            // FilterAttribute.
            if (this.EditorWrapper.SettingsViewState == ESettingsViewState.Edit)
            {
                var block = this.EditorWrapper.ExistingBlock as FilterBlock;

                var filter = block.Filter as FilterAttribute;

                this.Filter.ColumnName = filter.ColumnName;
                this.Filter.CompareMethod = filter.CompareMethod;
                this.Filter.CompareValue = filter.CompareValue;
                this.Filter.CompareArray = filter.CompareArray;
                this.Filter.RemoveFilter = filter.RemoveFilter;
                this.Filter.TimeSpanUnits = filter.TimeSpanUnits;
                this.Filter.LowerValue = filter.LowerValue;
                this.Filter.UpperValue = filter.UpperValue;
                this.Filter.ActivityNameIfEventAttribute = filter.ActivityNameIfEventAttribute;
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Cleared first so messages from an earlier run do not pile up.
                this.ValidationErrorMessages.Clear();

                if (this.ValdetorFilterAttribute != null)
                {
                    // Waits on the child's validation task and appends each of its messages.
                    foreach (var itemx in this.ValdetorFilterAttribute.ValidateInputSettings().Result)
                    {
                        this.ValidationErrorMessages.Add(itemx);
                    }
                }

                if (Filter.CompareMethod == CompareMethodEnum.Between)
                {
                    // Lower 10 and Upper 5 adds the message, equal bounds pass, and a missing
                    // bound skips the check.
                    if (Filter.LowerValue != null && Filter.UpperValue != null && Filter.UpperValue < Filter.LowerValue)
                        this.ValidationErrorMessages.Add("Upper value must not be less than the Lower value");
                }

                // The parent gets true only when no message was collected.
                this.NotifyParent(!this.ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                this.RaiseException(ex, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\Components\\valdetor.FilterViews\\valdetor.FilterViews\\Attribute\\Attribute\\FilterAttributeEditor.razor.cs", "ValidateInputSettings");
            }
        }

        /// <summary>
        /// Passed to the child as its OnException callback.
        /// </summary>
        private void HandleException(Exception ex)
        {
            this.RaiseException(ex, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\Components\\valdetor.FilterViews\\valdetor.FilterViews\\Attribute\\Attribute\\FilterAttributeEditor.razor.cs", "HandleException");
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Expects a FilterBlock holding a FilterAttribute.
            var filter = ((block as FilterBlock)?.Filter) as FilterAttribute;

            // Field, Activity ("Any" when there is no activity name) and the comparison's display
            // name are always added first.
            var parameters = new Dictionary<string, object>()
            {
                { "Field", filter.ColumnName },
                { "Activity", string.IsNullOrEmpty(filter.ActivityNameIfEventAttribute) ? "Any" : filter.ActivityNameIfEventAttribute},  
                { "Comparison Method", filter.CompareMethod.GetDisplayName() }

            };

            // Branches are tried in order. A Between filter with a missing bound falls through to
            // the single-value branches below.
            if (filter.LowerValue != null && filter.UpperValue != null && filter.CompareMethod == CompareMethodEnum.Between)
            {
                // Dates use the invariant "MMM d yyyy" form: abbreviated month, day without a
                // leading zero, four-digit year.
                if (filter.LowerValue.GetType() == typeof(DateTime))
                {
                    parameters.Add("Lower Value", ((DateTime)filter.LowerValue).ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    parameters.Add("Lower Value", filter.LowerValue);
                }

                if (filter.UpperValue.GetType() == typeof(DateTime))
                {
                    parameters.Add("Upper Value", ((DateTime)filter.UpperValue).ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    parameters.Add("Upper Value", filter.UpperValue);
                }
            }
            else if (filter.CompareArray != null && filter.CompareMethod == CompareMethodEnum.IsOneOf)
            {
                // Only the count is shown, e.g. a three-item array gives "3 selected".
                parameters.Add("Value", $"{filter.CompareArray.Length} selected");
            }
            else if (filter.CompareValue == null)
            {
                // Null here and an empty string below both show as "Blank".
                parameters.Add("Value", "Blank");
            }
            else if (filter.CompareValue is string)
            {
                if (string.IsNullOrEmpty(filter.CompareValue as string))
                    parameters.Add("Value", "Blank");
                else
                    parameters.Add("Value", filter.CompareValue);
            }
            else if (filter.CompareValue is DateTime)
            {
                parameters.Add("Value", ((DateTime)filter.CompareValue).ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                parameters.Add("Value", filter.CompareValue);
            }

            // RemoveFilter true gives "Removed", false gives "Kept".
            parameters.Add("Cases", filter.RemoveFilter ? "Removed" : "Kept");

            return parameters;
        }

        /// <summary>
        /// Does nothing unless there is a wrapper with AutoTitle on.
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            // update the title
            if (this.EditorWrapper != null)
            {
                if (this.EditorWrapper.AutoTitle)
                {
                    var caseView = this.EditorWrapper.CaseView;
                    // The English description needs both a case view and a filter. If either is
                    // missing, or ToEnglish returns null, the generator below is used instead.
                    if (caseView != null && Filter != null)
                    {
                        var title = this.Filter.ToEnglish(caseView);
                        if (title != null)
                        {
                            await this.EditorWrapper.UpdateTitle(title);
                            // Returning here keeps the generated title from overwriting the
                            // English one.
                            return;
                        }
                    }
                    FilterAttributeTitleGenerator generator = new FilterAttributeTitleGenerator(Filter);
                    var generatedTitle = generator.GenerateTitle();
                    await this.EditorWrapper.UpdateTitle(generatedTitle);
                }
            }
        }

        /// <summary>
        /// Hands the current working filter to the base class.
        /// </summary>
        protected override IFilter GetFilter()
        {
            return Filter;
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void HandleOnFilterChanged(FilterAttribute args)
        {
            try
            {
                // Replaces the working filter with the object the child sends, rather than merging
                // fields.
                Filter = args;
            }
            catch (Exception ex)
            {
                this.RaiseException(ex, "D:\\Agents\\N_Net8_1\\_work\\2\\s\\Components\\valdetor.FilterViews\\valdetor.FilterViews\\Attribute\\Attribute\\FilterAttributeEditor.razor.cs", "HandleOnFilterChanged");
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until Filter is set.
            if (Filter != null)
            {
                // Sequence numbers 0 to 7 are fixed constants that the renderer uses to match
                // frames between renders, so they must stay unique and unchanged.
                builder.OpenComponent<ValdetorFilterAttribute>(0);
                builder.AddComponentParameter(1, "Filter", Filter);
                builder.AddComponentParameter(2, "FilterChanged", EventCallback.Factory.Create<FilterAttribute>(this, HandleOnFilterChanged));
                builder.AddComponentParameter(3, "CaseView", this.EditorWrapper.CaseView);
                builder.AddComponentParameter(4, "SettingsViewState", this.EditorWrapper.SettingsViewState);
                // Each value change in the child regenerates the title.
                builder.AddComponentParameter(5, "OnValueChanged", EventCallback.Factory.Create(this, async () => await AutoGenerateTitle()));
                builder.AddComponentParameter(6, "OnException", EventCallback.Factory.Create<Exception>(this, HandleException));
                // Keeps ValdetorFilterAttribute pointing at the rendered child so
                // ValidateInputSettings can call it.
                builder.AddComponentReferenceCapture(7, value => ValdetorFilterAttribute = (ValdetorFilterAttribute)value);
                builder.CloseComponent();
            }
        }
    }
}
