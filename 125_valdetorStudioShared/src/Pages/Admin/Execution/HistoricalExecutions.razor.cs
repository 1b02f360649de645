/*
 * An admin page with three tabs, Calculator, Filter and Notebook, built directly in a hand-written
 * render tree. Clicking a tab button stores that tab's name in ActiveTab, and the page then
 * re-renders. On that render, TabButtonClass highlights the chosen button, and the content area
 * shows either the CalculatorExecutionsTab component or a localized placeholder message. Each
 * render also records the calculator component's instance in CalculatorTab.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.Admin.Execution;

/// <summary>
/// Admin page for viewing historical execution data for Calculators, Filters and Notebooks
/// </summary>
[Authorize(Policy = "ManageTenantsPolicy")]
[Layout(typeof(ValdetorLayout))]
[Route("/admin/historical-executions")]
public class HistoricalExecutions : ComponentBase
{
    /// <summary>
    /// This string is passed raw to AddMarkupContent inside the title icon fragment, so it is not
    /// escaped and must stay well-formed markup.
    /// </summary>
    private const string ClockIconSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5 tw-fill-current\" viewBox=\"0 0 24 24\"><path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm5.848 12.459c.202.038.202.333.001.372-1.907.361-6.045 1.111-6.547 1.111-.719 0-1.301-.582-1.301-1.301 0-.512.77-5.447 1.125-7.445.034-.192.312-.181.343.014l.985 6.238 5.394 1.011z\"></path></svg>";

    /// <summary>
    /// The Filter and Notebook placeholder panels both use this class, so changing it restyles
    /// both.
    /// </summary>
    private const string PlaceholderClass = "tw-flex tw-items-center tw-justify-center tw-h-full tw-text-gray-500";

    /// <summary>
    /// Localization service
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Application state cascaded from the layout
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// The render and button-class logic only recognise "Calculator", "Filter" and "Notebook". Any
    /// other value leaves the content area empty, because none of the branches match. Starting at
    /// "Calculator" makes the first render show the calculator tab.
    /// </summary>
    private string ActiveTab { get; set; } = "Calculator";

    /// <summary>
    /// Reference to the Calculator tab component
    /// </summary>
    private CalculatorExecutionsTab? CalculatorTab { get; set; }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both fragments run at render time, so the localized title is looked up again on every
        // render. They are handed to PageTitle as ChildContent and to TitleBarHeader as
        // TitleIconContent.
        RenderFragment pageTitle = title => title.AddContent(2, L["Admin.Execution.HistoricalExecutions"].Value);
        RenderFragment titleIcon = icon => icon.AddMarkupContent(9, ClockIconSvg);

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", pageTitle);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-4 tw-p-8 tw-font-Poppins tw-overflow-hidden");

        builder.OpenComponent<TitleBarHeader>(6);
        builder.AddComponentParameter(7, "Title", L["Admin.Execution.HistoricalExecutions"].Value);
        builder.AddAttribute(8, "TitleIconContent", titleIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n\r\n    \r\n    ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-flex tw-border-b tw-border-gray-200");

        builder.OpenElement(13, "button");
        // The callback is created with this component as its receiver, so Blazor re-renders the
        // page after the click. That re-render is what shows the newly selected tab.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = "Calculator"));
        // The class is worked out again on each render from the current ActiveTab.
        builder.AddAttribute(15, "class", TabButtonClass("Calculator"));
        builder.AddContent(16, L["Admin.Execution.Calculators"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = "Filter"));
        builder.AddAttribute(20, "class", TabButtonClass("Filter"));
        builder.AddContent(21, L["Admin.Execution.Filters"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n        ");

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveTab = "Notebook"));
        builder.AddAttribute(25, "class", TabButtonClass("Notebook"));
        builder.AddContent(26, L["Admin.Execution.Notebooks"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n\r\n    \r\n    ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden");

        // Each branch uses its own sequence numbers, so the diff sees different frames. Switching
        // away from Calculator removes the CalculatorExecutionsTab instance, and switching back
        // creates a new one.
        if (ActiveTab == "Calculator")
        {
            builder.OpenComponent<CalculatorExecutionsTab>(30);
            // The captured reference is set again whenever the component is rendered. It is not
            // cleared when another tab is chosen.
            builder.AddComponentReferenceCapture(31, component => CalculatorTab = (CalculatorExecutionsTab)component);
            builder.CloseComponent();
        }
        else if (ActiveTab == "Filter")
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", PlaceholderClass);
            builder.OpenElement(34, "div");
            builder.AddContent(35, L["Admin.Execution.FilterComingSoon"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (ActiveTab == "Notebook")
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", PlaceholderClass);
            builder.OpenElement(38, "div");
            builder.AddContent(39, L["Admin.Execution.NotebookComingSoon"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // These closes must mirror the opens: first the content container, then the outer page
        // div.
        builder.CloseElement();
        builder.CloseElement();
    }

    private string TabButtonClass(string tab)
    {
        // For example, when ActiveTab is "Filter", TabButtonClass("Filter") returns the base
        // classes plus the border and primary-text classes. The "Calculator" and "Notebook"
        // buttons get the header text colour with a hover change instead.
        return "tw-px-6 tw-py-3 tw-font-medium tw-text-sm " +
               (ActiveTab == tab ? "tw-border-b-2 tw-border-primary tw-text-primary" : "tw-text-headertext hover:tw-text-primary");
    }
}
