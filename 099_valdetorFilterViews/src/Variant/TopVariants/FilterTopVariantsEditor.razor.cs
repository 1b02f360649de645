using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using System.Linq;

namespace valdetor.FilterViews.Variant.TopVariants
{
    public partial class FilterTopVariantsEditor : ValdetorFilterEditorBase
    {
        private FilterTopVariants Filter { get; set; }
        private FilterTopVariantsValidator FilterValidator { get; set; }

        /// <summary>
        /// The number of variants in the case.
        /// </summary>
        public int MaxVariants { get; set; }

        /// <summary>
        /// The displayed percent (0 - 100) that will be converted
        /// in to value between 0 and 1.
        /// </summary>
        public double ThresholdPercent { get; set; }

        /// <summary>
        /// The displayed threshold value integer bewteen 0 and the maximum
        /// number of variants.
        /// </summary>
        public int ThresholdInt { get; set; }

        /// <summary>
        /// The current filter mode.
        /// We store a separate filter mode because on occasion
        /// it does not match the filter property.
        /// </summary>
        private FilterTopVariantsModeEnum FilterMode { get; set; }

        private List<FilterTopVariantsModeEnum> ValidModes = [FilterTopVariantsModeEnum.VariantCount, FilterTopVariantsModeEnum.VariantPercent, FilterTopVariantsModeEnum.CasePercent];

        /// <summary>
        /// Manages the rendering of the page, set in OnAfterRenderAsync
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// if true redraw the widget.
        /// </summary>
        public bool Reset { get; private set; }

        /// <summary>
        /// Called when the editor is initialized by Blazor
        /// </summary>
        protected override void OnInitialized()
        {
            // Errors while reading the case view or an existing block are passed to RaiseException
            // rather than thrown out of Blazor initialisation.
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Called when the editor has detailed the UI elements
        /// and we can perform UI related tasks.
        /// </summary>
        /// <param name="firstRender"></param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Ready is set only after the first render, so BuildRenderTree draws nothing on that
            // pass and the inputs appear once the defaults from OnInitialized are in place.
            if (firstRender)
            {
                // flag to draw the view
                Ready = true;

                // and refresh the UI in a few mS
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                StateHasChanged();
            }
        }

        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the settings of a top variants filter block as display values.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Returns an empty dictionary when the block is not a filter block or does not hold a
            // top variants filter.
            FilterTopVariants? filter = (block as FilterBlock)?.Filter as FilterTopVariants;

            if (filter != null)
            {
                // The mode is always listed first, then either a count or a percent depending on
                // the mode, then whether cases are removed or kept.
                var values = new Dictionary<string, object>() { { "Variant Mode", $"{filter.FilterMode}" } };
                switch (filter.FilterMode)
                {
                    case FilterTopVariantsModeEnum.VariantCount:
                        // In count mode the threshold is shown as a whole number of variants.
                        values.Add("Number of Variants", (int)filter.ThresholdValue);
                        break;
                    case FilterTopVariantsModeEnum.CasePercent:
                    case FilterTopVariantsModeEnum.VariantPercent:
                        // Both percent modes store a fraction from 0 to 1 and show it as a percent
                        // with one decimal place.
                        var percent = ModelToEnglishHelper.ShowPercent(filter.ThresholdValue, 1);
                        values.Add("Percent", percent);
                        break;
                }

                values.Add("Cases", filter.RemoveFilter ? "Removed" : "Kept");
                return values;
            }
            return [];
        }

        protected override Engine.FilterAndCalculator.Filter.IFilter GetFilter()
        {
            return Filter;
        }

        public override void ValidateInputSettings()
        {

            // The filter and its validator are created in SetDefaultValues, so this throws if
            // validation runs before initialisation.
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
            ArgumentNullException.ThrowIfNull(FilterValidator, nameof(FilterValidator));

            try
            {
                var validationResult = FilterValidator.Validate(Filter!);
                if (!validationResult.IsValid)
                {
                    // Error messages are replaced only when validation fails, and the parent is
                    // notified of the result either way.
                    ValidationErrorMessages = validationResult.Errors.Select(failure => failure.ErrorMessage).ToList();
                }
                NotifyParent(validationResult.IsValid);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
                return;
            }
        }

        /// <summary>
        /// Sets up the default values for the filter.
        /// </summary>
        /// <param name="caseView"></param>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // process for both NEW and OPEN.
            MaxVariants = FilterTopVariants.GetVariantCount(caseView);

            Filter = new FilterTopVariants();
            FilterValidator = new FilterTopVariantsValidator();

            // Only the New and Open states set up the filter. Any other state leaves a blank
            // filter with MaxVariants set.
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    // A new filter starts in count mode with its variant count set to the number
                    // of variants found in the case view.
                    Filter.VariantCount = MaxVariants;
                    FilterMode = FilterTopVariantsModeEnum.VariantCount;
                    Filter.FilterMode = FilterMode;
                    break;
                case ESettingsViewState.Edit:
                    var currentBlock = EditorWrapper.ExistingBlock as FilterBlock;
                    // Opening an existing editor requires an existing filter block, otherwise an
                    // ArgumentNullException is thrown and passed to RaiseException.
                    ArgumentNullException.ThrowIfNull(currentBlock, nameof(currentBlock));
                    var currentFilter = (currentBlock.Filter as FilterTopVariants)!;

                    // the editor mode we use should match the filter mode.
                    ArgumentNullException.ThrowIfNull(currentFilter.FilterMode);
                    // The editor mode is copied from the saved filter so the matching input, count
                    // or percent, is rendered when an existing block is opened.
                    FilterMode = (FilterTopVariantsModeEnum)currentFilter.FilterMode!;

                    Filter.FilterMode = FilterMode;

                    // the fake percent - we scale the filter value between 0 and 1
                    // to 0 and 100
                    if (FilterMode == FilterTopVariantsModeEnum.VariantCount)
                    {
                        // In count mode the stored threshold is a whole number of variants, so it
                        // is truncated to int for the count input.
                        ThresholdInt = (int)currentFilter.ThresholdValue!;
                        Filter.ThresholdValue = ThresholdInt;
                    }
                    else
                    {
                        // The stored filter holds a fraction from 0 to 1, so the displayed value
                        // is scaled up by 100: a stored 0.25 shows as 25.
                        ThresholdPercent = currentFilter.ThresholdValue! * 100.0;
                        Filter.ThresholdValue = currentFilter.ThresholdValue;
                    }

                    // remove or keep cases?
                    Filter.RemoveFilter = currentFilter.RemoveFilter;
                    break;
            }
        }

        #region ThresholdMode Handling

        /// <summary>
        /// Handles the dropdown for the "filter mode" The user
        /// is trying to change the type of filter that will be
        /// applied, top N count variants or top percent variants
        /// 
        /// This is a big workaround to reset the components. The
        /// components don't seem to accept the value we use, then
        /// present the data, and then update the value. So you
        /// can't change view modes and update values.
        /// Since we are refreshing the screen again, we need to
        /// also reset the filter value and validate it.
        /// </summary>
        /// <param name="result"></param>
        private async Task HandleOnModeChanged(FilterTopVariantsModeEnum result)
        {
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));
            Filter.ThresholdValue = (result == FilterTopVariantsModeEnum.VariantCount) ? (MaxVariants == 0 ? 0 : 1) : 0.0d;
            Filter.FilterMode = result;
            // While Reset is true the percent input is left out of the render tree. The next
            // render after Reset returns to false creates it again, so it starts from the current
            // values instead of keeping its old state.
            Reset = true;

            // refresh the UI in a few mS
            await Task.Delay(1);
            // refresh the UI's
            await InvokeAsync(StateHasChanged);
            // Reset must be cleared only after the render above has run, otherwise the input is
            // never removed and recreated.
            Reset = false;
            // provide time for the controls to reset
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// This method is bound to the change event for the count input field.
        /// </summary>
        private void HandleThresholdIntChange(int value)
        {
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));

            // validate user input
            if (MaxVariants == 0)
            {
                ThresholdInt = 0;
                Filter.ThresholdValue = 0;
                return;
            }

            // Out-of-range entries show a message and leave both the displayed value and the
            // filter value unchanged.
            if (value < 1)
            {
                MessageService?.ShowError($"Value should be in the range of 1 - {MaxVariants}.");
                return;
            }

            if (value > MaxVariants)
            {
                MessageService?.ShowError($"Value should be in the range of 1 - {MaxVariants}.");
                return;
            }

            ThresholdInt = value;
            Filter.ThresholdValue = value;
        }

        /// <summary>
        /// This method is bound to the change event for the percent input field.
        ///
        /// This UI control is a workaround - it will show a user 0 to 100 but the filter needs 0 to 1
        /// so we convert the entry when the user is done with the control.
        /// </summary>
        /// <param name="value"></param>
        private void HandleThresholdPercentChange(double value)
        {
            ArgumentNullException.ThrowIfNull(Filter, nameof(Filter));

            // validate user input
            if (value < 0)
            {
                MessageService?.ShowError($"Value should be in the range of 0 - 100.");
                return;
            }

            if (value > 100)
            {
                MessageService?.ShowError($"Value should be in the range of 0 - 100.");
                return;
            }

            ThresholdPercent = value;
            // Converts the displayed percent back to the fraction the filter stores and validates
            // against: an entry of 25 becomes 0.25.
            Filter.ThresholdValue = value / 100.0;
        }
        #endregion

        /// <summary>
        /// Called to build the HTML content for the component.
        /// </summary>
        /// <param name="__builder"></param>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // we need two passes through the view state, we do not
            // draw the UI until the filter is ready. OnAfterRendererAsync
            // sets Ready to true after the filter is ready and we have
            // the value set.
            if (Ready && Filter != null)
            {
                // Sequence numbers 0 to 22 are fixed per component so the Blazor diff can match
                // elements across renders. Keep them unique and constant when editing.
                __builder.OpenComponent<ValdetorDropdownEnumSingle<FilterTopVariantsModeEnum>>(0);
                __builder.AddComponentParameter(1, "Items", ValidModes);
                // The modes are listed in the order given in ValidModes rather than sorted.
                __builder.AddComponentParameter(2, "DisableAutoSort", true);
                __builder.AddComponentParameter(3, "LabelText", "Filter Mode");
                // OnSelectedItemChanged resets the threshold and rebuilds the inputs.
                // SelectedItemChanged below keeps the displayed mode in step with the selection.
                __builder.AddComponentParameter(4, "OnSelectedItemChanged", EventCallback.Factory.Create<FilterTopVariantsModeEnum>(this, HandleOnModeChanged));
                __builder.AddComponentParameter(5, "SelectedItem", FilterMode);
                __builder.AddComponentParameter(6, "SelectedItemChanged", EventCallback.Factory.Create<FilterTopVariantsModeEnum>(this, value => FilterMode = value));
                __builder.CloseComponent();

                // Only one threshold input is shown at a time, chosen by the editor's mode and not
                // by the filter's.
                if (FilterMode == FilterTopVariantsModeEnum.VariantCount)
                {
                    __builder.OpenComponent<ValdetorSimpleInputNumber<int>>(7);
                    __builder.AddComponentParameter(8, "LabelText", $"Top Variants (Max: {MaxVariants})");
                    __builder.AddComponentParameter(9, "Value", ThresholdInt);
                    __builder.AddComponentParameter(10, "OnValueChanged", EventCallback.Factory.Create<int>(this, HandleThresholdIntChange));
                    __builder.AddComponentParameter(11, "min", "1");
                    __builder.AddComponentParameter(12, "max", MaxVariants.ToString());
                    __builder.CloseComponent();
                }
                else
                {
                    if (!Reset)
                    {
                        // Percent input has to be between 0 and 100, but we filter between 0 and 1, so:
                        __builder.OpenComponent<ValdetorSimpleInputNumber<double>>(13);
                        __builder.AddComponentParameter(14, "LabelText", "Top Variants (0 - 100) %");
                        __builder.AddComponentParameter(15, "Value", ThresholdPercent);
                        __builder.AddComponentParameter(16, "OnValueChanged", EventCallback.Factory.Create<double>(this, HandleThresholdPercentChange));
                        __builder.AddComponentParameter(17, "min", "0");
                        __builder.AddComponentParameter(18, "max", "1");
                        __builder.CloseComponent();
                    }
                }

                __builder.OpenComponent<ValdetorSimpleInputCheckbox>(19);
                __builder.AddComponentParameter(20, "LabelText", "Remove selected cases");
                __builder.AddComponentParameter(21, "Value", this.Filter.RemoveFilter);
                // Checkbox changes write straight to the filter, with no validation step.
                __builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Filter.RemoveFilter = value));
                __builder.CloseComponent();
            }
        }
    }
}
