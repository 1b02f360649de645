/*
 * Lets a user edit the Case Stage calculator's message template and insert placeholders into it at
 * the cursor. On initialisation it copies the calculator's current template and resolves the
 * calculator's stored detail-attribute names into columns of CaseView. Those columns render as
 * chips that insert <display name>, and TemplateVariables render as chips that insert [variable].
 * The text area reports its cursor through SetCursorPosition, which the insert methods use as the
 * insertion index, and it binds its text back into Template. Send writes Template onto the
 * calculator and passes it to OnSubmit; Cancel only raises OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Performance.CaseStage
{

    /// <summary>
    /// Dialog component for inserting attributes to message template for Case Stage calculator
    /// </summary>
    public class CaseStageMessageTemplateDialog : ComponentBase
    {
        [Inject]
        public required MessageService MessageService { get; set; }

        [Parameter]
        public EventCallback<string> OnSubmit { get; set; }
        [Parameter]
        public EventCallback OnClose { get; set; }
        [Parameter]
        public CalculatorCaseStage Calculator { get; set; }
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        /// <summary>
        /// Working copy of the template text; edits and insertions change only this until Submit
        /// copies it to the calculator.
        /// </summary>
        public string Template { get; private set; }
        /// <summary>
        /// Filled once in OnInitialized, in the order of the calculator's DetailAttributes.
        /// </summary>
        public List<SuperColumn> DetailsAttribute { get; set; } = new();
        /// <summary>
        /// Each name is inserted verbatim inside square brackets by InsertVariable.
        /// </summary>
        public List<string> TemplateVariables { get; set; } = new() { "Recipient", "UserName" };
        /// <summary>
        /// Character index last reported by the text area. It starts at 0, so an insert made before
        /// any report lands at the start of the text.
        /// </summary>
        public int CurrentPosition { get; private set; }


        /// <summary>
        /// Runs once per component instance, so a CaseView or Calculator parameter that changes
        /// later does not rebuild the attribute list.
        /// </summary>
        protected override void OnInitialized()
        {
            // A null Calculator leaves Template null, which the insert methods treat as empty.
            Template = Calculator?.MessageTemplate;
            if (CaseView != null)
            {
                var attributes = CalculatorCaseStage.GetValidListColumns(CaseView);
                if (Calculator?.DetailAttributes != null )
                {
                    foreach (var attribute in Calculator.DetailAttributes)
                    {
                        // Stored names are matched by exact ColumnName. A name with no valid
                        // column is skipped, and a name listed twice adds the same column twice.
                        var column = attributes.FirstOrDefault(c => c.ColumnName == attribute);
                        if (column != null)
                        {
                            DetailsAttribute.Add(column);

                        }
                    }
                }

            }
        }


        /// <summary>
        /// Submits the message template by sending it to the calculator then invoking the OnSubmit callback
        /// </summary>
        /// <returns></returns>
        private async Task Submit()
        {
            if (Calculator != null)
            {
                // This changes the object the parent passed in, so the parent's calculator holds
                // the new template even before OnSubmit runs.
                Calculator.MessageTemplate = Template;
            }

            await OnSubmit.InvokeAsync(Template);
        }

        private void SetCursorPosition(int position)
        {
            // Only the index is stored; nothing displayed depends on it, so no rerender is
            // requested.
            CurrentPosition = position;
        }

        /// <summary>
        /// Insert attribute into the message template according to the <Attribute> format
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task InsertAttribute(string value)
        {
            try
            {
                // A blank or whitespace-only template is replaced outright rather than inserted
                // into, which also keeps Insert from running on null. The early return skips the
                // explicit rerender, but the component still rerenders once the click's
                // EventCallback completes.
                if (string.IsNullOrWhiteSpace(Template))
                {
                    Template = $"<{value}>";
                    return;
                }

                // Example: Template "Hi ", CurrentPosition 3 and value "Stage" give "Hi <Stage>".
                // The position is not advanced, so a second insert made before the text area
                // reports again also goes at index 3, ahead of the first. A position past the end
                // makes Insert throw; the throw is logged below and Template stays unchanged.
                Template = Template.Insert(CurrentPosition, $"<{value}>");

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so a failed insert leaves the dialog open and
                // usable.
                MessageService.LogError("CaseStageMessageTemplateDialog InsertAttribute", ex);
            }
        }

        /// <summary>
        /// Insert variable into the message template according to the [variable] format
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task InsertVariable(string value)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Template))
                {
                    Template = $"[{value}]";
                    return;
                }

                // Same rules as InsertAttribute; for example, inserting Recipient into "Dear " at
                // index 5 gives "Dear [Recipient]".
                Template = Template.Insert(CurrentPosition, $"[{value}]");

                await InvokeAsync(StateHasChanged);

            }
            catch (Exception ex)
            {
                MessageService.LogError("CaseStageMessageTemplateDialog InsertVariable", ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "55%");
            builder.AddComponentParameter(2, "MinWidth", "350px");
            // Visibility is fixed to shown and the built-in close button is hidden, leaving Cancel
            // and Send as the only exits rendered here.
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.AddMarkupContent(6, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl tw-flex tw-space-x-2 tw-items-center tw-justify-between\">Message Template</div>");
            }));
            builder.AddAttribute(7, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(8, "div");
                body.AddAttribute(9, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-2 tw-overflow-hidden");
                body.AddMarkupContent(10, "<div class=\"tw-font-medium tw-italic tw-text-sm\">Select attribute(s) or variable(s) to insert into message template.</div>");

                body.OpenElement(11, "div");
                body.AddAttribute(12, "class", "tw-flex tw-flex-col tw-space-y-2");
                body.AddMarkupContent(13, "<div>Detail Attributes</div>");

                body.OpenElement(14, "div");
                body.AddAttribute(15, "class", "tw-flex tw-flex-wrap tw-gap-2");
                foreach (var column in DetailsAttribute)
                {
                    body.OpenElement(16, "div");
                    // The chip inserts the column's display name, not its ColumnName, so the
                    // placeholder matches the text the user sees on the chip.
                    body.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertAttribute(column.GetDisplayName())));
                    body.AddAttribute(18, "class", "tw-cursor-pointer tw-text-xs tw-rounded tw-px-2 tw-py-1 tw-bg-containerwrapper");
                    body.AddContent(19, column.GetDisplayName());
                    body.CloseElement();
                }
                body.CloseElement();

                body.AddMarkupContent(21, "<div>Template Variables</div>");

                body.OpenElement(22, "div");
                body.AddAttribute(23, "class", "tw-flex tw-flex-wrap tw-gap-2");
                foreach (var variable in TemplateVariables)
                {
                    body.OpenElement(24, "div");
                    body.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertVariable(variable)));
                    body.AddAttribute(26, "class", "tw-cursor-pointer tw-text-xs tw-rounded tw-px-2 tw-py-1 tw-bg-containerwrapper");
                    body.AddContent(27, variable);
                    body.CloseElement();
                }
                body.CloseElement();

                body.CloseElement();

                body.OpenComponent<ValdetorSimpleInputTextArea>(29);
                body.AddComponentParameter(30, "Rows", (int?)16);
                // The text area reports cursor moves here, so the insert methods know where to
                // place placeholders.
                body.AddComponentParameter(31, "OnCursorPosition", EventCallback.Factory.Create<int>(this, SetCursorPosition));
                body.AddComponentParameter(32, "Value", Template);
                // Typing updates Template directly, and the next render passes it back as Value,
                // so the box and the insert methods work on the same text.
                body.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Template = value; }));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.AddAttribute(34, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(35, "div");
                footer.AddAttribute(36, "class", "tw-flex-1 tw-flex tw-space-x-2 tw-justify-end");

                footer.OpenComponent<SuperButton>(37);
                footer.AddComponentParameter(38, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(39, "ButtonClassColor", "danger");
                footer.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
                footer.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, "Cancel")));
                footer.CloseComponent();

                footer.OpenComponent<SuperButton>(44);
                footer.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                footer.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "Send")));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

    }
}
