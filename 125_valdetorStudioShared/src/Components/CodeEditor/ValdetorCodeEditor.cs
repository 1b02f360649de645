/*
 * Blazor component that hosts a CodeMirror 6 editor from GaelJ.BlazorCodeMirror6 inside an
 * ErrorBoundary, with a fixed set of editor options. The caller's Text becomes the editor's Doc,
 * Language is mapped to a CodeMirrorLanguage on every render, and edits flow back out through
 * HandleDocChanged to OnTextChanged. SetValueAsync lets a holder of a component reference push new
 * text in. If the editor throws while rendering, a short error block with the exception message
 * replaces it.
 */
using GaelJ.BlazorCodeMirror6;
using GaelJ.BlazorCodeMirror6.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Components.CodeEditor;

/// <summary>
/// Thin Blazor wrapper around CodeMirror6Wrapper. Manages language mapping
/// and exposes a simpler API than raw GaelJ.BlazorCodeMirror6.
/// </summary>
public class ValdetorCodeEditor : ComponentBase
{
    /// <summary>Initial text to display when the editor is created.</summary>
    [Parameter] public string? Text { get; set; }

    /// <summary>Syntax-highlighting language. Accepted: "sql", "python", "markdown", "json", "yaml", "csharp", "javascript", "typescript", "xml", "html", "css".</summary>
    [Parameter] public string Language { get; set; } = "sql";

    /// <summary>When true, the editor is read-only.</summary>
    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>Called when the user edits the document.</summary>
    [Parameter] public EventCallback<string> OnTextChanged { get; set; }

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree once the wrapper is first rendered, and
    /// null until then.
    /// </summary>
    private CodeMirror6Wrapper? _editor;

    /// <summary>
    /// Recomputed on each read, so a new Language parameter takes effect at the next render.
    /// </summary>
    private CodeMirrorLanguage _codeMirrorLanguage => MapLanguage(Language);

    /// <summary>
    /// Forwards the edited document to the caller without writing it back to Text, so Text keeps
    /// the last value set by the parent or by SetValueAsync.
    /// </summary>
    private async Task HandleDocChanged(string newDoc)
    {
        await OnTextChanged.InvokeAsync(newDoc);
    }

    /// <summary>Replace editor content without forcing a full remount.</summary>
    public async Task SetValueAsync(string value)
    {
        // The parent's next parameter update replaces this value with its own Text.
        Text = value;
        // StateChange-only edits don't need a remount; GaelJ re-renders on Doc parameter change.
        await InvokeAsync(StateHasChanged);
    }

    private static CodeMirrorLanguage MapLanguage(string language)
    {
        // The name is lowercased first, so "SQL" and "Sql" both map to Sql; any other name yields
        // the enum's default value.
        return language.ToLowerInvariant() switch
        {
            "sql" => CodeMirrorLanguage.Sql,
            "python" => CodeMirrorLanguage.Python,
            "markdown" => CodeMirrorLanguage.Markdown,
            "json" => CodeMirrorLanguage.Json,
            "yaml" => CodeMirrorLanguage.Yaml,
            "csharp" => CodeMirrorLanguage.Csharp,
            "javascript" => CodeMirrorLanguage.Javascript,
            "typescript" => CodeMirrorLanguage.Typescript,
            "xml" => CodeMirrorLanguage.Xml,
            "html" => CodeMirrorLanguage.Html,
            "css" => CodeMirrorLanguage.Css,
            _ => default
        };
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ErrorBoundary>(0);
        // ErrorBoundary catches exceptions thrown while rendering this child content and shows the
        // ErrorContent below instead.
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(2, "div");
            __builder2.AddAttribute(3, "class", "tw-w-full tw-h-full tw-overflow-auto valdetor-codemirror-container");
            __builder2.OpenComponent<CodeMirror6Wrapper>(4);
            __builder2.AddComponentParameter(5, "Doc", Text);
            __builder2.AddComponentParameter(6, "DocChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandleDocChanged));
            __builder2.AddComponentParameter(7, "Language", (CodeMirrorLanguage?)_codeMirrorLanguage);
            __builder2.AddComponentParameter(8, "Theme", (ThemeMirrorTheme?)ThemeMirrorTheme.TokyoNight);
            __builder2.AddComponentParameter(9, "ReadOnly", ReadOnly);
            // Editable is always the inverse of ReadOnly, so the two wrapper flags agree.
            __builder2.AddComponentParameter(10, "Editable", !ReadOnly);
            __builder2.AddComponentParameter(11, "LineWrapping", false);
            __builder2.AddComponentParameter(12, "LineNumbers", true);
            __builder2.AddComponentParameter(13, "HighlightActiveLine", true);
            __builder2.AddComponentParameter(14, "ScrollPastEnd", false);
            __builder2.AddComponentParameter(15, "TabSize", 4);
            __builder2.AddComponentParameter(16, "Height", "100%");
            __builder2.AddComponentParameter(17, "MaxHeight", "100%");
            __builder2.AddComponentReferenceCapture(18, (__value) => { _editor = (CodeMirror6Wrapper)__value; });
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(19, "ErrorContent", (Microsoft.AspNetCore.Components.RenderFragment<System.Exception>)(ex => __builder2 =>
        {
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "class", "tw-p-4 tw-text-red-400");
            __builder2.AddMarkupContent(22, "<p>Code editor failed to load.</p>\r\n            ");
            __builder2.OpenElement(23, "pre");
            __builder2.AddAttribute(24, "class", "tw-text-xs tw-whitespace-pre-wrap tw-mt-2");
            // Only the exception's message is shown, encoded as text.
            __builder2.AddContent(25, ex.Message);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
