/*
 * Provides a Blazor editor for an activity-frequency filter, where the user enters the minimum and
 * maximum as percentages. The filter stores these as fractions (the percent divided by 100), while
 * the display fields keep the percent values. On first render, defaults come from the wrapper's
 * settings state: 5 and 100 when adding, or the existing block's filter values scaled back by 100
 * when editing. The change handlers parse input, update both the display field and the filter,
 * then request a re-render. ValidateInputSettings runs the FluentValidation rules on the fractions
 * and tells the parent whether they pass.
 */
namespace valdetor.FilterViews.Activity.ActivityFrequency
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using FluentValidation;
    using valdetor.Engine.Blocks;
    using valdetor.Engine.FilterAndCalculator.Filter;
    using valdetor.Engine.FilterAndCalculator.Filter.Activity;
    using valdetor.Engine.Model.Super;

    public partial class FilterActivityFrequencyEditor : ValdetorFilterEditorBase
    {
        /// <summary>
        /// Created in OnInitialized, before SetDefaultValues runs on first render; the percent
        /// setters skip all updates while it is null.
        /// </summary>
        private FilterActivityFrequency Filter { get; set; }
        /// <summary>
        /// Display values are percents (0 to 100), while the filter holds fractions; for example,
        /// 25 shown here means 0.25 on the filter.
        /// </summary>
        private double MinValueDisplay { get; set; }
        private double MaxValueDisplay { get; set; }

        private FilterActivityFrequencyValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            Filter = new FilterActivityFrequency();
            Validator = new FilterActivityFrequencyValidator();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Defaults are applied after the first render, so the short delay and
                    // StateHasChanged that follow are what make the new values appear.
                    SetDefaultValues(EditorWrapper.CaseView);

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            switch (EditorWrapper.SettingsViewState)
            {
                case valdetor.BlockViews.ESettingsViewState.Add:
                    SetMinimumPercent(5);
                    SetMaximumPercent(100);
                    break;
                case valdetor.BlockViews.ESettingsViewState.Edit:
                    var filter = (EditorWrapper.ExistingBlock as FilterBlock)?.Filter as FilterActivityFrequency;
                    // Stored values are fractions, so they are multiplied back to percents before
                    // going through the setters; for example, 0.05 becomes 5 and then 0.05 again.
                    SetMinimumPercent(filter.MinimumPercent * 100);
                    SetMaximumPercent(filter.MaximumPercent  * 100);
                    break;
                default:
                    break;
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                // Only a FilterBlock that holds this filter type yields parameters, reported as
                // percents (for example, 0.5 becomes 50); any other block falls through to null.
                if ((block as valdetor.Engine.Blocks.FilterBlock)?.Filter is FilterActivityFrequency filter)
                {
                    return new Dictionary<string, object>
                    {
                        { "Min Percent", filter.MinimumPercent * 100 },
                        { "Max Percent", filter.MaximumPercent * 100 }
                    };
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            return null;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Clearing first keeps earlier errors from leaking into a passing run;
                // NotifyParent receives true only when the list ends up empty.
                ValidationErrorMessages.Clear();

                var result = Validator.Validate(Filter);

                if (!result.IsValid)
                {
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetMinimumPercent(double minValue)
        {
            if (Filter != null)
            {
                MinValueDisplay = minValue;
                // For example, an input of 5 stores 0.05.
                Filter.MinimumPercent = minValue / 100;
            }
        }

        private void SetMaximumPercent(double maxValue)
        {
            if (Filter != null)
            {
                MaxValueDisplay = maxValue;
                Filter.MaximumPercent = maxValue / 100;
            }
        }

        private async Task HandleOnMinValueChanged(ChangeEventArgs args)
        {
            try
            {
                // Null or non-numeric input is ignored, leaving both the display value and the
                // filter unchanged.
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out double value))
                {
                    SetMinimumPercent(value);

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnMaxValueChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out double value))
                {
                    SetMaximumPercent(value);

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }

    class FilterActivityFrequencyValidator : AbstractValidator<FilterActivityFrequency>
    {
        public FilterActivityFrequencyValidator()
        {
            // The rules check fractions from 0 to 1 inclusive, while the messages speak of 0 to
            // 100 because users type percents. The comparison reads the current MaximumPercent, so
            // equal minimum and maximum pass.
            RuleFor(f => f.MinimumPercent)
                .InclusiveBetween(0, 1)
                .WithMessage("Minimum Percent should be between 0 to 100")
                .Must((f, value) => value <= f.MaximumPercent)
                .WithMessage("Minimum Percent should be less than or equal to Maximum Percent");

            // The maximum has only a range rule; its ordering against the minimum is checked by
            // the minimum's rule above.
            RuleFor(f => f.MaximumPercent)
                .InclusiveBetween(0, 1)
                .WithMessage("Maximum Percent should be between 0 to 100");
        }
    }
}
