/*
 * Renders an email-settings panel for an EmailSettings object supplied by the parent and writes
 * each edit straight into that same object. A frequency dropdown is shown whenever settings are
 * present. Row count, column count and a "don't send CSV" checkbox appear only when the frequency
 * is not noemail. Each child editor's ValueChanged lambda stores the new value, and its change
 * callback runs OnSettingsChanged, which raises EmailSettingsChanged with the same instance and
 * routes any exception to OnException. A parent holding a reference can call Validate to collect
 * FluentValidation messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.CalculatorViews.Components.Email
{
    public class EmailSettingsEditor : ComponentBase
    {
        /// <summary>
        /// The email settings we are editing.
        /// </summary>
        [Parameter]
        public EmailSettings EmailSettings { get; set; }

        /// <summary>
        /// Call back event for when the email settings have changed.
        /// </summary>
        [Parameter]
        public EventCallback<EmailSettings> EmailSettingsChanged { get; set; }

        /// <summary>
        /// Call back to process exceptions that occur within the control.
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// The frequencies passed to the dropdown, in the order listed in SetValidEmailFrequency.
        /// </summary>
        private List<EmailFrequencyEnum> ValidEmailFrequency { get; set; }

        /// <summary>
        /// Created in OnInitialized. Before that it is null, and Validate then reports no errors.
        /// </summary>
        private EmailSettingsValidator Validator { get; set; }

        protected override void OnInitialized()
        {
            ValidEmailFrequency = new List<EmailFrequencyEnum>();
            Validator = new EmailSettingsValidator();
            // Runs after the validator is created, so both fields are set before the first
            // BuildRenderTree.
            this.SetValidEmailFrequency();
        }

        /// <summary>
        /// Returns one message per failed rule. An empty list means the settings passed, or that
        /// validation could not run yet.
        /// </summary>
        public List<string> Validate()
        {
            // The null-conditional leaves validationResults null before initialization. The
            // property pattern below does not match null, so that case falls through to the empty
            // list. Example: EmailRowCount 0 fails GreaterThan(0) and yields one message.
            var validationResults = this.Validator?.Validate(this.EmailSettings);
            if (validationResults is { IsValid: false })
                return validationResults.Errors.Select(x => x.ErrorMessage).ToList();

            return new List<string>();
        }

        private void SetValidEmailFrequency()
        {
            // noemail is the value that hides the other inputs in BuildRenderTree.
            this.ValidEmailFrequency = new List<EmailFrequencyEnum>()
                                       {
                                           EmailFrequencyEnum.noemail,
                                           EmailFrequencyEnum.daily,
                                           EmailFrequencyEnum.weekly,
                                           EmailFrequencyEnum.monthly
                                       };
        }

        /// <summary>
        /// Awaiting the parent's handler lets its exceptions, including ones thrown after an await,
        /// be caught here and forwarded instead of reaching the renderer.
        /// </summary>
        private async Task OnSettingsChanged()
        {
            try
            {
                await this.EmailSettingsChanged.InvokeAsync(this.EmailSettings);
            }
            catch (Exception ex)
            {
                await this.OnException.InvokeAsync(ex);
            }
        }

        private void HandleOnDontSendCsvWithEmailChanged(ChangeEventArgs args)
        {
            try
            {
                // For a checkbox, Blazor supplies a bool, whose ToString gives "True" or "False".
                // bool.TryParse accepts both. Null or unparsable values leave the settings
                // unchanged and raise no event.
                if (args != null && args.Value != null && bool.TryParse(args.Value.ToString(), out var selectedValue))
                {
                    this.EmailSettings.DontSendCsvWithEmail = selectedValue;
                    // The task is discarded rather than awaited, so the catch below sees only
                    // exceptions thrown before the parent's handler first yields.
                    _ = this.EmailSettingsChanged.InvokeAsync(this.EmailSettings);
                }
            }
            catch (Exception ex)
            {
                _ = this.OnException.InvokeAsync(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing at all is rendered until the parent supplies settings.
            if (this.EmailSettings == null)
                return;

            // Sequence numbers are fixed literals so Blazor's diff can match frames across
            // renders. Each call site must keep its own constant number.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
            builder.AddMarkupContent(2, "<h1 class=\"tw--mt-5 tw-w-32 tw-text-center tw-bg-background tw-font-semibold tw-pb-3\">Email Settings</h1>\r\n        ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-grid tw-grid-cols-3 tw-gap-2");

            builder.OpenComponent<ValdetorDropdownEnumSingle<EmailFrequencyEnum>>(5);
            builder.AddComponentParameter(6, "LabelText", "Email Frequency");
            builder.AddComponentParameter(7, "Items", this.ValidEmailFrequency);
            // OnSettingsChanged ignores the selected value and sends the whole EmailSettings
            // object. The SelectedItemChanged lambda below is what stores the value.
            builder.AddComponentParameter(8, "OnSelectedItemChanged", EventCallback.Factory.Create<EmailFrequencyEnum>(this, this.OnSettingsChanged));
            builder.AddComponentParameter(9, "SelectedItem", this.EmailSettings.EmailFrequency);
            builder.AddComponentParameter(10, "SelectedItemChanged", EventCallback.Factory.Create<EmailFrequencyEnum>(this, value => this.EmailSettings.EmailFrequency = value));
            builder.CloseComponent();

            // Choosing noemail removes these inputs on the next render, but their values stay in
            // EmailSettings.
            if (this.EmailSettings.EmailFrequency != EmailFrequencyEnum.noemail)
            {
                builder.OpenComponent<ValdetorSimpleInputNumber<int>>(11);
                builder.AddComponentParameter(12, "LabelText", "Email Row Count");
                builder.AddComponentParameter(13, "OnValueChanged", EventCallback.Factory.Create<int>(this, this.OnSettingsChanged));
                builder.AddComponentParameter(14, "Value", this.EmailSettings.EmailRowCount);
                builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<int>(this, value => this.EmailSettings.EmailRowCount = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputNumber<int>>(16);
                builder.AddComponentParameter(17, "LabelText", "Email Column Count");
                builder.AddComponentParameter(18, "OnValueChanged", EventCallback.Factory.Create<int>(this, this.OnSettingsChanged));
                builder.AddComponentParameter(19, "Value", this.EmailSettings.EmailColumnCount);
                builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<int>(this, value => this.EmailSettings.EmailColumnCount = value));
                builder.CloseComponent();

                builder.AddMarkupContent(21, "\r\n                ");
                builder.OpenElement(22, "div");
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "id", "dontSendCsv");
                builder.AddAttribute(25, "type", "checkbox");
                // The checked attribute drives what the checkbox displays. Edits arrive through
                // onchange, not through any two-way binding.
                builder.AddAttribute(26, "value", this.EmailSettings.DontSendCsvWithEmail);
                builder.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.HandleOnDontSendCsvWithEmailChanged));
                builder.AddAttribute(28, "checked", this.EmailSettings.DontSendCsvWithEmail);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n                    ");
                builder.AddMarkupContent(30, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"dontSendCsv\">Don't send CSV with email</label>");
                builder.CloseElement();
            }

            // Closes the grid div and then the bordered outer div, matching the two OpenElement
            // calls at the top.
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Checks only that EmailRowCount is greater than zero, so 0 or -3 fails and 1 passes.
    /// EmailColumnCount is not checked. The rule also applies when the frequency is noemail and the
    /// row input is hidden.
    /// </summary>
    internal class EmailSettingsValidator : AbstractValidator<EmailSettings>
    {
        public EmailSettingsValidator()
        {
            _ = this.RuleFor(r => r.EmailRowCount).GreaterThan(0);
        }
    }
}
