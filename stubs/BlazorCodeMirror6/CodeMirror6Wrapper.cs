// Stand-in for the GaelJ.BlazorCodeMirror6 package, which no registry serves.
// Only what valdetor calls (125's ValdetorCodeEditor): the CodeMirror6Wrapper component with the parameters it
// sets, and the language and theme enums. It is a plain <textarea> bound to the document: each edit goes to
// DocChanged; ReadOnly/Editable make it read-only; language and theme are written as classes; no syntax colouring.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GaelJ.BlazorCodeMirror6.Models;

namespace GaelJ.BlazorCodeMirror6.Models
{
    public enum CodeMirrorLanguage
    {
        PlainText,
        Sql,
        Python,
        Markdown,
        Json,
        Yaml,
        Csharp,
        Javascript,
        Typescript,
        Xml,
        Html,
        Css,
    }

    public enum ThemeMirrorTheme
    {
        Default,
        TokyoNight,
    }
}

namespace GaelJ.BlazorCodeMirror6
{
    public class CodeMirror6Wrapper : ComponentBase
    {
        [Parameter] public string? Doc { get; set; }
        [Parameter] public EventCallback<string?> DocChanged { get; set; }
        [Parameter] public CodeMirrorLanguage? Language { get; set; }
        [Parameter] public ThemeMirrorTheme? Theme { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Editable { get; set; } = true;
        [Parameter] public bool LineWrapping { get; set; }
        [Parameter] public bool LineNumbers { get; set; }
        [Parameter] public bool HighlightActiveLine { get; set; }
        [Parameter] public bool ScrollPastEnd { get; set; }
        [Parameter] public int TabSize { get; set; } = 2;
        [Parameter] public string? Height { get; set; }
        [Parameter] public string? MaxHeight { get; set; }

        private async Task OnInput(ChangeEventArgs e)
        {
            Doc = e.Value?.ToString();
            await DocChanged.InvokeAsync(Doc);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var css = "cm-editor";
            if (Language is { } language) css += " language-" + language.ToString().ToLowerInvariant();
            if (Theme is { } theme) css += " cm-theme-" + theme.ToString().ToLowerInvariant();
            if (LineNumbers) css += " cm-line-numbers";
            if (HighlightActiveLine) css += " cm-highlight-active-line";
            if (ScrollPastEnd) css += " cm-scroll-past-end";

            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", css);
            builder.AddAttribute(2, "spellcheck", "false");
            builder.AddAttribute(3, "wrap", LineWrapping ? "soft" : "off");
            builder.AddAttribute(4, "readonly", ReadOnly || !Editable);
            builder.AddAttribute(5, "style", $"width:100%;tab-size:{TabSize};height:{Height};max-height:{MaxHeight}");
            builder.AddAttribute(6, "value", Doc);
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.CloseElement();
        }
    }
}
