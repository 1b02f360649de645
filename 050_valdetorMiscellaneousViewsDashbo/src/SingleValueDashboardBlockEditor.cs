/*
 * Renders and drives a Blazor editor that turns one value selected from a calculator block into a
 * dashboard block with a chosen display format and panel settings. On initialisation,
 * SetDefaultValues seeds the selector, title, description and display settings, either fresh for a
 * new block or copied from an existing one. It then calls GetOutput, which computes the current
 * value and derives from it the format list, the numeric flag and the valid panel types.
 * BuildRenderTree reads that shared state to draw the inputs and a live preview, and the change
 * handlers write user edits back into it. ValidateInputSettings ends in NotifyParent, which hands
 * a new block with JSON-serialised display settings to EditorWrapper, or forwards the validation
 * errors.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Shared.Helpers;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using System.Reflection;
using System.Text.Json;

namespace valdetor.MiscellaneousViews.Dashboard
{
    /// <summary>
    /// EditorWrapper, MessageService and ValidationErrorMessages are not declared here and come
    /// from ValdetorEditorBase; this class overrides its initialisation, validation and
    /// notification steps.
    /// </summary>
    public class SingleValueDashboardBlockEditor : ValdetorEditorBase
    {
        /// <summary>
        /// Gets the single value output block options
        /// </summary>
        public SelectorSingleValue SingleValueSelector { get; set; }

        /// <summary>
        /// Gets the dashboard panel types that are valid for the current output value
        /// </summary>
        public DashboardPanelBase[] DashboardPanelTypes { get; set; }

        /// <summary>
        /// Gets the preview formats for the current selected value
        /// </summary>
        public Dictionary<string, string> PreviewFormats { get; set; }

        /// <summary>
        /// Gets the OutputValue for the block, this is based on the selected single
        /// </summary>
        public SelectorOutput OutputValue { get; set; }

        /// <summary>
        /// Gets the cyraNex parent block
        /// </summary>
        public CalculatorBlock ParentBlock { get; set; }

        /// <summary>
        /// Gets or sets the existing dashboard block when editing an existing dashboard block
        /// </summary>
        public DashboardBlock Block { get; set; }

        /// <summary>
        /// Gets or sets the title of the template
        /// </summary>
        private string Title { get; set; }

        /// <summary>
        /// Gets or sets the description of the template
        /// </summary>
        private string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the current output value is a numeric type
        /// </summary>
        private bool IsCurrentOutputValueNumeric { get; set; }

        /// <summary>
        /// Gets or sets the dashboard panel display settings
        /// </summary>
        private SingleValuePanelDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// Injected by dependency injection and used in every catch block below, tagged with the
        /// type name and the current method.
        /// </summary>
        [Inject]
        private ILogger<SingleValueDashboardBlockEditor> Log { get; set; }

        /// <summary>
        /// Exceptions are logged and shown to the user rather than rethrown, so the component still
        /// renders; if ParentBlock stayed null, BuildRenderTree draws nothing.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Does nothing: the title comes from the parent block in Add mode, from the existing block
        /// in Edit mode, or from the user's input.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This editor supplies no parameters and returns null.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return null;
        }

        /// <summary>
        /// On success a new DashboardBlock is built each time, even in Edit mode, instead of
        /// changing Block; failures here are only logged, not shown to the user.
        /// </summary>
        protected override void NotifyParent(bool success)
        {
            try
            {
                if (success)
                {
                    // Display settings are stored as a JSON string; SetDefaultValues deserialises
                    // the same string in Edit mode, so a ticked Absolute Value box is restored
                    // when the block is reopened.
                    var displaySettings = JsonSerializer.Serialize(DisplaySettings);
                    var dashboardBlock = new DashboardBlock()
                    {
                        ParentBlock = ParentBlock,
                        DataSelector = SingleValueSelector,
                        DisplaySettings = displaySettings,
                    };

                    // Update the title and description of the dashboard block
                    EditorWrapper.Title = Title;
                    // Title and description go on the wrapper, not on the new block object, before
                    // it is handed over as valid.
                    EditorWrapper.Description = Description;
                    EditorWrapper.SetValidBlock(dashboardBlock);
                }
                else
                {
                    // Forwards the messages collected by ValidateInputSettings so the wrapper can
                    // show them alongside any others.
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        /// <summary>
        /// All state is reset first, so each branch starts from empty objects and a settings view
        /// state that matches neither case keeps those defaults and the previous ParentBlock.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            ValidationErrorMessages = new List<string>();
            SingleValueSelector = new SelectorSingleValue();
            PreviewFormats = new Dictionary<string, string>();
            OutputValue = new SelectorOutput();
            // A fresh settings object is created on every initialisation. The EditExisting branch
            // below replaces it with the settings stored on the existing block.
            DisplaySettings = new SingleValuePanelDisplaySettings();

            // The wrapper's view state decides whether the editor starts blank or loads an
            // existing block.
            switch (EditorWrapper.SettingsViewState)
            {
                // New Block
                case ESettingsViewState.Add:
                    // An 'as' cast, so a parent that is not a CalculatorBlock gives null here.
                    ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                    SingleValueSelector = new SelectorSingleValue();
                    PreviewFormats = new Dictionary<string, string>();
                    OutputValue = new SelectorOutput();
                    Title = ParentBlock.Title;
                    // New blocks start with the format key "A", which the Display Format list
                    // shows as selected when it is one of the PreviewFormats keys.
                    SingleValueSelector.FormatText = "A";
                    break;

                // Editing an existing block
                case ESettingsViewState.Edit:
                    // Values are copied field by field into the fresh selector instead of reusing
                    // the stored one, so edits in this editor change only the copy.
                    Block = EditorWrapper.ExistingBlock as DashboardBlock;
                    ParentBlock = EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;
                    var existingSelector = Block.DataSelector as SelectorSingleValue;
                    Title = Block.Title;
                    Description = Block.Description;
                    SingleValueSelector.FormatText = existingSelector.FormatText;
                    SingleValueSelector.DefaultPanelType = existingSelector.DefaultPanelType;
                    SingleValueSelector.DefaultPanelSize = existingSelector.DefaultPanelSize;
                    // Null or empty stored settings keep the default object, and a stored JSON
                    // null also falls back to a new instance.
                    if (!string.IsNullOrEmpty(Block.DisplaySettings))
                    {
                        DisplaySettings = JsonSerializer.Deserialize<SingleValuePanelDisplaySettings>(Block.DisplaySettings) ?? new SingleValuePanelDisplaySettings();
                    }
                    break;
            }

            // Runs for both modes once ParentBlock and the selector settings are in place.
            GetOutput();
        }

        /// <summary>
        /// The selected value must be computed first because the three steps that follow all read
        /// OutputValue; an exception stops the remaining steps and is shown to the user.
        /// </summary>
        public void GetOutput()
        {
            try
            {
                // Gets the output value from the selected settings
                OutputValue = SingleValueSelector.Select(ParentBlock);
                GetValidFormats();
                SetCurrentOutputValueType();
                GetValidPanelTypes();
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// args.Value is the value of the chosen option, which is a PreviewFormats key.
        /// </summary>
        public void OutputFormatChanged(ChangeEventArgs args)
        {
            SingleValueSelector.FormatText = args.Value.ToString();
        }

        /// <summary>
        /// A DefaultPanelType already present, for example one copied in Edit mode, is kept; only
        /// an empty one is filled with the class name of the first valid panel.
        /// </summary>
        private void GetValidPanelTypes()
        {
            try
            {
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(OutputValue.OutputValue) as DashboardPanelBase[];

                // Sets the default values
                if (DashboardPanelTypes.Length > 0 && string.IsNullOrEmpty(SingleValueSelector.DefaultPanelType))
                {
                    SingleValueSelector.DefaultPanelType = DashboardPanelTypes.FirstOrDefault()?.GetType().Name;
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// A null output value passes a null type to the helper.
        /// </summary>
        private void GetValidFormats()
        {
            // Gets the valid formats for the current output value
            PreviewFormats = GetFormatHelper.GetValidFormats(((object)OutputValue.OutputValue)?.GetType());
        }

        /// <summary>
        /// The flag decides whether the Absolute Value checkbox is rendered.
        /// </summary>
        private void SetCurrentOutputValueType()
        {
            Type valueTypeInfo = ((object)OutputValue.OutputValue)?.GetType();
            IsCurrentOutputValueNumeric = valueTypeInfo.IsNumericType();
        }

        /// <summary>
        /// The list is cleared first so repeated calls do not pile up messages; the only check is a
        /// non-null selector, which SetDefaultValues assigns on every path.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();

            // Select Validation
            if (SingleValueSelector == null)
            {
                ValidationErrorMessages.Add("Valid data is required");
            }

            if (!ValidationErrorMessages.Any())
            {
                NotifyParent(true);
                return;
            }

            NotifyParent(false);
        }

        /// <summary>
        /// Gets the preview format for the selected format string
        /// </summary>
        private string PreviewFormat()
        {
            // Because value is dynamic, Math.Abs binds at run time to the overload for its actual
            // type, for example decimal -12.5 becomes 12.5; a type with no Abs overload, or
            // int.MinValue, throws and the preview is empty.
            try
            {
                dynamic value = OutputValue.OutputValue;

                if (DisplaySettings.CalculateAbsoluteValue)
                {
                    value = Math.Abs(value);
                }

                // A null or empty FormatText passes a null format key instead of an empty one.
                if (SingleValueSelector != null && !string.IsNullOrEmpty(SingleValueSelector.FormatText))
                {
                    return GetFormattedPreviewValue(value, SingleValueSelector.FormatText);
                }

                return GetFormattedPreviewValue(value, null);
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Decimal, double and float values are cast to their static types so the helper overload
        /// that takes a tenant id is chosen; any other type, such as an int 42, goes to the
        /// two-argument call without a tenant id.
        /// </summary>
        private string GetFormattedPreviewValue(dynamic value, string formatKey)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Null when there is no wrapper, which is still passed on for the three floating-point
            // types.
            var currentTenantId = EditorWrapper?.TenantId;

            // Handle numeric types explicitly for precision control
            Type valueType = ((object)value)?.GetType();
            if (valueType == typeof(decimal))
            {
                var decimalValue = (decimal)(dynamic)value;
                return GetFormatHelper.GetFormattedValue(decimalValue, formatKey, currentTenantId);
            }

            if (valueType == typeof(double))
            {
                var doubleValue = (double)(dynamic)value;
                return GetFormatHelper.GetFormattedValue(doubleValue, formatKey, currentTenantId);
            }

            if (valueType == typeof(float))
            {
                var floatValue = (float)(dynamic)value;
                return GetFormatHelper.GetFormattedValue(floatValue, formatKey, currentTenantId);
            }

            return GetFormatHelper.GetFormattedValue(value, formatKey);
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers that Blazor uses for diffing, so
        /// they must stay constant for each element and attribute; nothing is drawn until a parent
        /// block is known.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ParentBlock == null)
            {
                return;
            }

            // Shared styling for the title, description and format inputs.
            const string inputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");

            // Title
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group tw-w-full");
            builder.AddMarkupContent(4, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"templateTitle\">Title</label>\r\n        ");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "id", "templateTitle");
            builder.AddAttribute(7, "class", inputClass);
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "placeholder", "Enter Text Here");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(Title));
            // The value attribute, the onchange binder and SetUpdatesAttributeName together form
            // two-way binding that writes Title when the input changes.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (string newTitle) => Title = newTitle, Title));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n    ");

            // Description
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-mb-6");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-h-5/6");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-w-full");
            builder.AddMarkupContent(19, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm\" for=\"templateDescription\">Description</label>\r\n                ");
            builder.OpenElement(20, "textarea");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "class", inputClass);
            builder.AddAttribute(23, "id", "templateDescription");
            builder.AddAttribute(24, "placeholder", "Enter Template Description");
            builder.AddAttribute(25, "rows", "12");
            builder.AddAttribute(26, "value", BindConverter.FormatValue(Description));
            // Same change-event binding pattern as the title, writing Description.
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string newDescription) => Description = newDescription, Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Display format selection
            if (PreviewFormats != null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "form-group tw-w-full");
                builder.AddMarkupContent(30, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"panelTypes\">Display Format</label>\r\n            ");
                builder.OpenElement(31, "select");
                builder.AddAttribute(32, "id", "formatSelector");
                // Marks the option whose key matches FormatText as selected.
                builder.AddAttribute(33, "value", SingleValueSelector?.FormatText);
                builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OutputFormatChanged));
                builder.AddAttribute(35, "class", inputClass);

                foreach (var format in PreviewFormats)
                {
                    builder.OpenElement(36, "option");
                    builder.AddAttribute(37, "value", format.Key);
                    // Option labels format the raw value and ignore the Absolute Value setting,
                    // which only the preview below applies.
                    object formattedValue = GetFormattedPreviewValue(OutputValue?.OutputValue, format.Key);
                    builder.AddContent(38, string.Format("Value: {0} | {1}", formattedValue, format.Value));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Absolute value option for numeric values
            if (IsCurrentOutputValueNumeric && DisplaySettings != null)
            {
                builder.OpenElement(39, "div");
                builder.OpenElement(40, "input");
                builder.AddAttribute(41, "checked", DisplaySettings.CalculateAbsoluteValue);
                builder.AddAttribute(42, "type", "checkbox");
                builder.AddAttribute(43, "id", "calculateAbsoluteValue");
                builder.AddAttribute(44, "value", BindConverter.FormatValue(DisplaySettings.CalculateAbsoluteValue));
                builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, (bool isAbsolute) => DisplaySettings.CalculateAbsoluteValue = isAbsolute, DisplaySettings.CalculateAbsoluteValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n            ");
                builder.AddMarkupContent(47, "<label for=\"calculateAbsoluteValue\">Absolute Value</label>");
                builder.CloseElement();
            }

            // Preview of the formatted value
            if (OutputValue != null && OutputValue.OutputValue != null)
            {
                builder.AddMarkupContent(48, "<div class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\">Preview</div>\r\n        ");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "tw-font-Poppins tw-font-bold tw-text-2xl tw-text-secondary tw-my-2");
                builder.AddContent(51, PreviewFormat());
                builder.CloseElement();
            }

            // Closes the outer flex container opened at the start of the render.
            builder.CloseElement();
        }
    }
}
