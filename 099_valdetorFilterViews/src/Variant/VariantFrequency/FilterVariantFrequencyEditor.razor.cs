/*
 * Edits a variant-frequency filter as two percentage inputs while storing fractions on the filter
 * object. OnInitialized creates the filter and validator. After the first render, defaults are
 * filled in: 5 and 100 when adding, or the existing filter's values when editing. The change
 * handlers pass parsed input through the same two setters, which keep the displayed percent and
 * the stored fraction in step. The validator and GetParameters therefore read fractions, and
 * GetParameters scales them back by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using Filter = valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterVariantFrequency;

namespace valdetor.FilterViews.Variant.VariantFrequency
{
    public class FilterVariantFrequencyEditor : ValdetorFilterEditorBase
    {
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// The filter being built or edited; its bounds hold fractions, so a typed 25 is stored as
        /// 0.25.
        /// </summary>
        private Filter Filter { get; set; }

        /// <summary>
        /// Percent values bound to the inputs, kept apart from the filter so the user sees 25
        /// rather than 0.25.
        /// </summary>
        private double MinValueDisplay { get; set; }
        private double MaxValueDisplay { get; set; }

        private FilterVariantFrequencyValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            Filter = new Filter();
            Validator = new FilterVariantFrequencyValidator();
        }

        /// <summary>
        /// Defaults are applied after the first render and followed by a re-render request, so the
        /// inputs pick up the new display values.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    SetDefaultValues(EditorWrapper.CaseView);

                    // Yields once, then queues StateHasChanged through InvokeAsync on the
                    // component's dispatcher.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception error)
                {
                    RaiseException(error);
                }
            }
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Any other state sets nothing, so both display values stay at 0.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    SetMinimumPercent(5);
                    SetMaximumPercent(100);
                    break;

                case ESettingsViewState.Edit: 
                    var existingFilter = (EditorWrapper.ExistingBlock as FilterBlock).Filter as Filter;
                    // Stored fractions are scaled back to percents, e.g. 0.05 becomes 5, which
                    // SetMinimumPercent divides back to 0.05.
                    SetMinimumPercent(existingFilter.MinimumPercent * 100);
                    SetMaximumPercent(existingFilter.MaximumPercent * 100);
                    break;
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// For example, bounds of 0.05 and 1.0 give "Min Percent" 5 and "Max Percent" 100. Returns
        /// null when the block is not a FilterBlock carrying this filter type, or when reading it
        /// throws.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            try
            {
                if ((block as Engine.Blocks.FilterBlock)?.Filter is Filter filter)
                {
                    return new Dictionary<string, object>
                    {
                        { "Min Percent", (filter.MinimumPercent * 100) },
                        { "Max Percent", (filter.MaximumPercent * 100) }
                    };
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
            return null;
        }

        protected override Engine.FilterAndCalculator.Filter.IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Clears old messages first so earlier failures don't linger; NotifyParent gets true only
        /// when no message remains.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages.Clear();
                var result = Validator.Validate(Filter);
                if (!result.IsValid)
                    ValidationErrorMessages = result.Errors.Select(failure => failure.ErrorMessage).ToList();

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Does nothing until Filter exists; otherwise it stores the percent for display and its
        /// fraction on the filter, e.g. 25 gives 0.25.
        /// </summary>
        private void SetMinimumPercent(double minValue)
        {
            if (Filter != null)
            {
                MinValueDisplay = minValue;
                Filter.MinimumPercent = minValue / 100.0;
            }
        }

        private void SetMaximumPercent(double maxValue)
        {
            if (Filter != null)
            {
                MaxValueDisplay = maxValue;
                Filter.MaximumPercent = maxValue / 100.0;
            }
        }

        /// <summary>
        /// Input that is missing or does not parse as a double under the current culture is
        /// ignored, leaving the previous value in place.
        /// </summary>
        private async Task HandleOnMinValueChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out var minValue))
                {
                    SetMinimumPercent(minValue);

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async Task HandleOnMaxValueChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null && double.TryParse(args.Value.ToString(), out var maxValue))
                {
                    SetMaximumPercent(maxValue);

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Builds two labeled number inputs in a two-column grid. The sequence numbers must stay
        /// constant literals so Blazor's diff can match elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Filter == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-2 tw-gap-4");

            builder.OpenElement(2, "div");
            builder.AddMarkupContent(3, "<label for=\"minValue\">Min Value (%)</label>\r\n            ");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "number");
            builder.AddAttribute(6, "id", "minValue");
            // Shows the percent; the onchange handler, not a two-way binding, writes changes back.
            builder.AddAttribute(7, "value", MinValueDisplay);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnMinValueChanged));
            builder.AddAttribute(9, "class", InputCssClass);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n        ");

            builder.OpenElement(11, "div");
            builder.AddMarkupContent(12, "<label for=\"maxValue\">Max Value (%)</label>\r\n            ");
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "number");
            builder.AddAttribute(15, "id", "maxValue");
            builder.AddAttribute(16, "value", MaxValueDisplay);
            builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnMaxValueChanged));
            builder.AddAttribute(18, "class", InputCssClass);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
