/*
 * Shows one alarm's case details as a three-column grid. A full-width header bar holds a clickable
 * "View Case" link for the alarm's case ID, followed by one label-and-value cell per entry in
 * DetailsColumns, with each value read from the alarm against CaseView. Clicking the link sets
 * ShowCaseDetails and rerenders, which makes BuildRenderTree append a CaseViewDialog for the same
 * case. That dialog's close callback clears the flag, so the next render drops it again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews.CommonViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Performance.CaseStage
{
    /// <summary>
    /// View to display specific case alarm details for Case Stage calculator
    /// </summary>
    public class CaseStageDetails : ComponentBase
    {
        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Parameter]
        public AlarmDTO Alarm { get; set; }
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        [Parameter]
        public ValdetorInvestigation Investigation { get; set; }
        [Parameter]
        public List<SuperColumn> DetailsColumns { get; set; } = new List<SuperColumn>();

        /// <summary>
        /// Decides whether the render tree includes the CaseViewDialog; it starts false, so the
        /// dialog appears only after the link is clicked.
        /// </summary>
        public bool ShowCaseDetails { get; private set; } = false;

        private async Task OpenCaseDialog(string caseId)
        {
            // The flag must be set before the rerender below, because BuildRenderTree reads it to
            // decide whether to emit the dialog.
            ShowCaseDetails = true;

            // A one-millisecond delay yields before the rerender is requested; InvokeAsync then
            // runs StateHasChanged on the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);


        }

        private async Task CloseCaseDialog()
        {
            // Clearing the flag leaves the CaseViewDialog out of the next render, so it is
            // removed; opening again builds a new one.
            ShowCaseDetails = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The header bar spans all three columns, so the detail cells that follow fill rows of
            // three. For example, five columns give one row of three and one row of two.
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-3 tw-gap-2 tw-text-sm tw-p-4 tw-rounded-lg tw-bg-containerwrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-1 tw-col-span-3 tw-p-2 tw-rounded-lg tw-bg-background");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "title", "View Case");
            builder.AddAttribute(6, "class", "tw-cursor-pointer tw-flex tw-items-center tw-space-x-1 hover:tw-underline tw-text-base tw-font-semibold");
            // With a null Alarm the click still opens the dialog and the label shows no ID,
            // because Alarm?.CaseId yields null; detail values likewise render empty instead of
            // throwing.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCaseDialog(Alarm?.CaseId)));
            builder.AddMarkupContent(8, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-h-6 tw-w-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"m21 21-5.197-5.197m0 0A7.5 7.5 0 1 0 5.196 5.196a7.5 7.5 0 0 0 10.607 10.607Z\"></path></svg>");
            builder.OpenElement(9, "div");
            builder.AddContent(10, "View Case: ");
            builder.AddContent(11, Alarm?.CaseId);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The same sequence numbers repeat on each pass, as Blazor expects inside loops; with
            // no @key, cells are matched to the previous render by position.
            foreach (var column in DetailsColumns)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-space-y-1");

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tw-uppercase tw-text-xs tw-opacity-50");
                builder.AddContent(16, column.DisplayName);
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-font-medium");
                builder.AddContent(20, Alarm?.GetColumnValue(column, CaseView));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            // The dialog gets the same case ID and investigation as this view, and IsFromShareLink
            // is always false here.
            if (ShowCaseDetails)
            {
                builder.OpenComponent<CaseViewDialog>(21);
                builder.AddComponentParameter(22, "OnCaseViewDialogClose", EventCallback.Factory.Create(this, CloseCaseDialog));
                builder.AddComponentParameter(23, "Investigation", Investigation);
                builder.AddComponentParameter(24, "CaseId", Alarm?.CaseId);
                builder.AddComponentParameter(25, "IsFromShareLink", false);
                builder.CloseComponent();
            }
        }
    }
}
