/*
 * Builds the goals step of an AI project wizard as a hand-written Blazor render tree. It shows an
 * intro panel with an icon, a localized title and a description, then a labelled textarea, then a
 * note panel. Every visible string comes from the injected localizer. The textarea is bound
 * two-way to State.AIGoals, so typing writes straight into the wizard state object supplied as a
 * parameter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Steps;

public class AIGoalsStep : ComponentBase
{
    /// <summary>
    /// Raw SVG markup, inserted through AddMarkupContent, so it is emitted unescaped; the trailing
    /// whitespace becomes part of the markup.
    /// </summary>
    private const string LightbulbIcon =
        "<svg class=\"tw-w-6 tw-h-6 tw-text-primary tw-flex-shrink-0 tw-mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">" +
        "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9.663 17h4.673M12 3v1m6.364 1.636l-.707.707M21 12h-1M4 12H3m3.343-5.657l-.707-.707m2.828 9.9a5 5 0 117.072 0l-.548.547A3.374 3.374 0 0014 18.469V19a2 2 0 11-4 0v-.531c0-.895-.356-1.754-.988-2.386l-.548-.547z\"></path>" +
        "</svg>\r\n            ";

    /// <summary>
    /// Must be supplied before the first render, because BuildRenderTree reads State.AIGoals and
    /// would throw while it is still null.
    /// </summary>
    [Parameter] public Models.AIProjectWizardState State { get; set; } = null!;

    [Inject] private IStringLocalizer<SharedResources> L { get; set; } = null!;

    /// <summary>
    /// The sequence numbers are fixed literals in source order so the diffing can match frames
    /// between renders; keep them constant and unique when editing, and keep every OpenElement
    /// paired with a CloseElement.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer container
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full");

        // Intro panel with icon, title and description
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-bg-primary/10 tw-border tw-border-primary/30 tw-rounded-lg tw-p-4");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-start tw-space-x-3");
        builder.AddMarkupContent(6, LightbulbIcon);
        builder.OpenElement(7, "div");
        builder.OpenElement(8, "h3");
        builder.AddAttribute(9, "class", "tw-font-semibold tw-text-primary tw-mb-1");
        builder.AddContent(10, L["AIWizard.Goals.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n                ");
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(14, L["AIWizard.Goals.Description"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Whitespace-only markup between sibling blocks, separate from element content.
        builder.AddMarkupContent(15, "\r\n\r\n    \r\n    ");

        // Goals input
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "tw-flex tw-flex-col tw-space-y-2 tw-flex-1");
        builder.OpenElement(18, "label");
        builder.AddAttribute(19, "class", "tw-font-semibold tw-text-secondary");
        builder.AddContent(20, L["AIWizard.Goals.InputLabel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n        ");
        builder.OpenElement(22, "p");
        builder.AddAttribute(23, "class", "tw-text-sm tw-text-bodytext tw-mb-2");
        builder.AddContent(24, L["AIWizard.Goals.InputHint"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n        ");
        builder.OpenElement(26, "textarea");
        builder.AddAttribute(27, "class", "tw-flex-1 tw-min-h-[200px] tw-border tw-border-containerwrapper tw-rounded-lg tw-px-4 tw-py-3 tw-text-secondary tw-bg-background focus:tw-outline-none focus:tw-border-primary tw-resize-none");
        builder.AddAttribute(28, "placeholder", L["AIWizard.Goals.Placeholder"].Value);
        // For a string, FormatValue passes the text through, so the textarea shows the current
        // State.AIGoals on each render.
        builder.AddAttribute(29, "value", BindConverter.FormatValue(State.AIGoals, culture: null));
        // The binder fires on every input event, assigns the new text to State.AIGoals, and, with
        // this as receiver, re-renders the component afterwards.
        builder.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(
            this,
            (string value) => State.AIGoals = value,
            State.AIGoals,
            culture: null));
        // Marks the oninput binder as updating "value", so the renderer records the typed text and
        // the next diff does not overwrite what the user has entered; it must follow the binder
        // attribute, inside the textarea.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n    \r\n    ");

        // Note panel
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "tw-bg-containerwrapper/30 tw-rounded-lg tw-p-3");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "tw-text-xs tw-text-bodytext");
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "tw-font-semibold");
        builder.AddContent(38, L["AIWizard.Goals.NoteLabel"].Value);
        builder.CloseElement();
        // Separates the bold note label from the note text that follows it.
        builder.AddContent(39, " ");
        builder.AddContent(40, L["AIWizard.Goals.NoteText"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Closes the outer container opened at sequence 0.
        builder.CloseElement();
    }
}
