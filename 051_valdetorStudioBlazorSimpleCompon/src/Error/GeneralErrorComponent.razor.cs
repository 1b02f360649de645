/*
 * Shows an error, warning or information message. The label and the CSS classes are chosen from
 * the flags and Title. If an exception is present, a dialog event can be published on the session
 * bus.
 */
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using System;

namespace valdetor.Studio.Blazor.SimpleComponents.Error
{
    public partial class GeneralErrorComponent
    {
        [Microsoft.AspNetCore.Components.Inject] required public ISessionBus SessionBus { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public string AdditionalMessage { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public string CssClass { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public string Style { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public Exception Exception { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public bool IsWarning { get; set; } = false;

        [Microsoft.AspNetCore.Components.Parameter] public string Title { get; set; } = null;

        [Microsoft.AspNetCore.Components.Parameter] public bool IsInformation { get; set; } = false;

        public void HandleShowExceptionDialog()
        {
            // Without an exception, nothing is published.
            if (this.Exception != null)
                SessionBus.Publish(new ShowExceptionDialogEvent() { Exception = this.Exception });
        }

        public string ErrorLevelLabel()
        {
            // A non-blank Title always wins. Otherwise IsWarning chooses "Warning" over "Error",
            // and IsInformation has no effect on the label.
            if (string.IsNullOrWhiteSpace(Title))
            {
                if (this.IsWarning)
                    return "Warning";
                return "Error";
            }
            else
                return Title;
        }

        public string ErrorLevelCss(bool hasHover = true)
        {
            string result;

            // IsInformation takes precedence over IsWarning.
            if (this.IsInformation)
                result = "tw-text-secondary";
            else if (this.IsWarning)
                result = "tw-text-warning";
            else
                result = "tw-text-danger";

            if (hasHover)
            {
                // Information never gets a hover class. A warning with hover gives
                // "tw-text-warning hover:tw-text-yellow-600".
                if (this.IsInformation)
                    result = "tw-text-secondary";
                else if (this.IsWarning)
                    result += " hover:tw-text-yellow-600";
                else
                    result += " hover:tw-text-red-700";
            }
            return result;
        }
    }
}
