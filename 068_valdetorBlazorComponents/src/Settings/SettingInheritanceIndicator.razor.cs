/*
 * Renders a coloured banner that shows where a setting's effective value comes from. Source
 * selects one of three branches. A tenant override is blue and has an optional revert button that
 * forwards to OnRevertToDefault. A server default is green and shows InheritedDisplayValue. Any
 * other value is grey and shows DefaultDisplayValue. The parent supplies display-ready strings and
 * handles the revert itself, and this component keeps no state of its own.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// Shows the source indicator for a setting value in tenant pages.
/// Displays whether value is Custom Override, Inherited from Server, or Using Default.
/// </summary>
public class SettingInheritanceIndicator : ComponentBase
{
    /// <summary>
    /// The source of the current value.
    /// </summary>
    [Parameter]
    public SettingSource Source { get; set; }

    /// <summary>
    /// The value inherited from server (if any).
    /// </summary>
    [Parameter]
    public string InheritedDisplayValue { get; set; }

    /// <summary>
    /// The default value (if any).
    /// </summary>
    [Parameter]
    public string DefaultDisplayValue { get; set; }

    /// <summary>
    /// Callback invoked when user clicks "Revert to server default".
    /// </summary>
    [Parameter]
    public EventCallback OnRevertToDefault { get; set; }

    /// <summary>
    /// Whether to show the revert button (only for Custom Override).
    /// </summary>
    [Parameter]
    public bool ShowRevertButton { get; set; } = true;

    /// <summary>
    /// Each branch uses its own sequence numbers, so the diff can tell the three layouts apart. The
    /// outer div's class joins fixed layout classes with the colours chosen by Source.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3 tw-p-2 tw-rounded " + GetBackgroundClass());

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2");

        if (Source == SettingSource.TenantOverride)
        {
            builder.AddMarkupContent(4, "<span class=\"tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-bg-blue-100 tw-text-blue-800 tw-rounded\">Custom Override</span>");
            // ShowRevertButton defaults to true, so the button appears for every override unless
            // the parent passes false. It is checked only in this branch.
            if (ShowRevertButton)
            {
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRevertToDefault));
                builder.AddAttribute(7, "class", "tw-text-xs tw-text-blue-600 hover:tw-text-blue-800 tw-underline tw-decoration-dotted");
                builder.AddContent(8, "Revert to server default");
                builder.CloseElement();
            }
        }
        else if (Source == SettingSource.ServerDefault)
        {
            builder.AddMarkupContent(9, "<span class=\"tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-bg-green-100 tw-text-green-800 tw-rounded\">Inherited from Server</span>");
            // A null or empty inherited value leaves out the parenthetical entirely, rather than
            // showing "(Server value: )".
            if (!string.IsNullOrEmpty(InheritedDisplayValue))
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "tw-text-xs tw-text-gray-600");
                builder.AddContent(12, "(Server value: ");
                builder.AddContent(13, InheritedDisplayValue);
                builder.AddContent(14, ")");
                builder.CloseElement();
            }
        }
        else
        {
            // Every Source value other than TenantOverride and ServerDefault reaches this branch
            // and gets the grey Using Default badge.
            builder.AddMarkupContent(15, "<span class=\"tw-px-2 tw-py-1 tw-text-xs tw-font-medium tw-bg-gray-100 tw-text-gray-600 tw-rounded\">Using Default</span>");
            if (!string.IsNullOrEmpty(DefaultDisplayValue))
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "tw-text-xs tw-text-gray-500");
                builder.AddContent(18, "(Default: ");
                builder.AddContent(19, DefaultDisplayValue);
                builder.AddContent(20, ")");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Follows the same split as BuildRenderTree. The discard arm gives unlisted Source values the
    /// grey styling, matching the Using Default badge.
    /// </summary>
    private string GetBackgroundClass()
    {
        return Source switch
        {
            SettingSource.TenantOverride => "tw-bg-blue-50 tw-border tw-border-blue-200",
            SettingSource.ServerDefault => "tw-bg-green-50 tw-border tw-border-green-200",
            _ => "tw-bg-gray-50 tw-border tw-border-gray-200"
        };
    }

    /// <summary>
    /// Adapts the button's MouseEventArgs handler to the parent's parameterless callback. Invoking
    /// an EventCallback that was never set does nothing.
    /// </summary>
    private async Task HandleRevertToDefault()
    {
        await OnRevertToDefault.InvokeAsync();
    }
}
