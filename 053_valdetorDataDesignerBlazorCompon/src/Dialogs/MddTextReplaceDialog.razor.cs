/*
 * Edits the active project's list of find/replace text pairs in a dialog. Whenever parameters
 * arrive while IsOpen is true, LoadPairs copies the stored pairs into _pairs, and all adding,
 * removing and typing changes only that copy. Save keeps the pairs whose find text is not blank,
 * writes them back to the transform project, persists it with SaveProject and then closes. A
 * failed save shows the exception message and leaves the dialog open. Cancel and the dialog's own
 * close raise only OnClose, so the copy is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.Engine.TranformData;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    public class MddTextReplaceDialog : ComponentBase
    {
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Inject] private MddProjectState ProjectState { get; set; } = default!;

        private List<ReplaceTextPair> _pairs = new();
        private string? _errorMessage;

        /// <summary>
        /// Reloads on every parameter update while open, so a parent rerender during editing
        /// replaces unsaved changes with the stored pairs.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (IsOpen)
            {
                _errorMessage = null;
                LoadPairs();
            }
        }

        /// <summary>
        /// A missing project, a missing transform project or a null pair array all lead to an empty
        /// list, so the dialog opens with only the "Add pair" button.
        /// </summary>
        private void LoadPairs()
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
            {
                _pairs = new List<ReplaceTextPair>();
                return;
            }

            var transformProject = project.GetTransformProject();
            if (transformProject?.ReplacementTextPairs != null)
            {
                // Work with copies so cancel doesn't modify the original
                _pairs = transformProject.ReplacementTextPairs
                    .Select(p => new ReplaceTextPair { FindText = p.FindText, ReplaceText = p.ReplaceText })
                    .ToList();
            }
            else
            {
                _pairs = new List<ReplaceTextPair>();
            }
        }

        private void AddPair()
        {
            // A new pair starts with empty fields. If its find text is never filled in, Save drops
            // it.
            _pairs.Add(new ReplaceTextPair());
        }

        private void RemovePair(int index)
        {
            // Indexes outside the current list are ignored rather than throwing.
            if (index >= 0 && index < _pairs.Count)
                _pairs.RemoveAt(index);
        }

        /// <summary>
        /// OnClose is raised only after SaveProject returns. If there is no project or transform
        /// project, the method returns without saving or closing.
        /// </summary>
        private async Task Save()
        {
            try
            {
                var project = ProjectState.ActiveProject;
                if (project == null)
                    return;

                var transformProject = project.GetTransformProject();
                if (transformProject == null)
                    return;

                // Only blank find text filters a pair out; replace text may be empty. Example:
                // pairs ("a","b"), ("  ","c") and ("x",null) save as ("a","b") and ("x",null).
                transformProject.ReplacementTextPairs = _pairs.Where(p => !string.IsNullOrWhiteSpace(p.FindText)).ToArray();
                project.SaveProject(transformProject);
                await OnClose.InvokeAsync();
            }
            catch (Exception ex)
            {
                // The message is rendered under the pair list, and the dialog stays open so the
                // edits can be retried.
                _errorMessage = ex.Message;
            }
        }

        private async Task Cancel()
        {
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Footer uses sequence 36 because RenderBody uses 6–35. Keep these numbers distinct
            // and unchanged per source position.
            builder.OpenComponent<MddDialog>(0);
            builder.AddComponentParameter(1, "IsOpen", IsOpen);
            builder.AddComponentParameter(2, "Title", "Replacement Text Pairs");
            builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
            builder.AddComponentParameter(4, "WidthClass", "tw-w-[600px]");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBody);
            builder.AddAttribute(36, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            const string inputClass = "tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-2 tw-py-1 tw-text-neutral-200 tw-text-xs focus:tw-outline-none focus:tw-border-accent tw-font-mono";

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");
            builder.AddMarkupContent(8, "<div class=\"tw-text-neutral-400 tw-text-xs\">\r\n                Define text replacements applied during build. Find text is replaced with Replace text in all SQL scripts.\r\n            </div>\r\n\r\n            ");
            builder.AddMarkupContent(9, "<div class=\"tw-grid tw-grid-cols-[1fr_1fr_auto] tw-gap-2 tw-text-neutral-500 tw-text-xs tw-font-semibold tw-uppercase\"><span>Find Text</span>\r\n                <span>Replace With</span>\r\n                <span class=\"tw-w-8\"></span></div>");

            // Every row reuses sequence numbers 10–27 and has no key, so the renderer matches rows
            // by position. After a removal, the later rows rerender with shifted values.
            for (int i = 0; i < _pairs.Count; i++)
            {
                // The copy is needed because the lambdas below would otherwise all capture the
                // single loop variable i, which equals _pairs.Count once the loop ends.
                int index = i;

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-grid tw-grid-cols-[1fr_1fr_auto] tw-gap-2 tw-items-center");

                builder.OpenElement(12, "input");
                builder.AddAttribute(13, "type", "text");
                builder.AddAttribute(14, "class", inputClass);
                builder.AddAttribute(15, "value", _pairs[index].FindText);
                // onchange fires when the input commits, not on each keystroke, and writes
                // straight into the copied pair.
                builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _pairs[index].FindText = e.Value?.ToString()));
                builder.CloseElement();

                builder.AddMarkupContent(17, "\r\n                    ");

                builder.OpenElement(18, "input");
                builder.AddAttribute(19, "type", "text");
                builder.AddAttribute(20, "class", inputClass);
                builder.AddAttribute(21, "value", _pairs[index].ReplaceText);
                builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _pairs[index].ReplaceText = e.Value?.ToString()));
                builder.CloseElement();

                builder.AddMarkupContent(23, "\r\n                    ");

                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "tw-text-neutral-500 hover:tw-text-red-400 tw-p-1 tw-rounded hover:tw-bg-neutral-700 tw-w-8 tw-text-center");
                // Removing a row relies on the captured index, and RemovePair's bounds check
                // covers a click against a list that has already shrunk.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePair(index)));
                builder.AddMarkupContent(27, "<i class=\"fas fa-times tw-text-xs\"></i>");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "tw-flex tw-items-center tw-gap-1.5 tw-text-accent tw-text-xs hover:tw-underline tw-self-start");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPair));
            builder.AddMarkupContent(31, "<i class=\"fas fa-plus tw-text-[10px]\"></i>\r\n                ");
            builder.AddMarkupContent(32, "<span>Add pair</span>");
            builder.CloseElement();

            // Checks only for null, so an empty exception message would still render an empty
            // error block.
            if (_errorMessage != null)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-text-red-400 tw-text-xs");
                builder.AddContent(35, _errorMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MddButton>(37);
            builder.AddComponentParameter(38, "Appearance", MddButtonAppearance.Neutral);
            builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, Cancel));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(content => content.AddContent(41, "Cancel")));
            builder.CloseComponent();

            builder.AddMarkupContent(42, "\r\n        ");

            builder.OpenComponent<MddButton>(43);
            builder.AddComponentParameter(44, "Appearance", MddButtonAppearance.Accent);
            // Save is never disabled. An empty list, or one with only blank find texts, saves as
            // an empty array.
            builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create(this, Save));
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "Save")));
            builder.CloseComponent();
        }
    }
}
