/*
 * Collects a note for one alarm at a Case Stage stage and hands it, with a reviewed flag, to the
 * parent. The dialog shows the alarm ID and stage name, embeds CaseStageDetails for the same
 * alarm, and binds a notes text area and a "Set To Reviewed" checkbox to AlarmNote and Reviewed.
 * HandleSubmit uses Submitting to guard against repeat clicks and rejects a blank note through
 * MessageService. Otherwise it raises OnSubmit with the alarm, note and flag; Cancel only raises
 * OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Performance.CaseStage
{

    /// <summary>
    /// Dialog component for submiting alaram notes for Case Stage calculator
    /// </summary>
    public class CaseStageNoteDialog : ComponentBase
    {
        [Inject]
        public required MessageService MessageService { get; set; }

        [Parameter]
        public ValdetorInvestigation Investigation { get; set; }
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        [Parameter]
        public List<SuperColumn> DetailColumns { get; set; } = new List<SuperColumn>();
        [Parameter]
        public required AlarmDTO Alarm { get; set; }
        [Parameter]
        public EventCallback<(AlarmDTO alarm, string note, bool reviewed)> OnSubmit { get; set; }
        [Parameter]
        public EventCallback OnClose { get; set; }
        [Parameter]
        public string StageName { get; set; }
        [Parameter]
        public string UserDisplayName { get; set; }

        /// <summary>
        /// Defaults to true, so a submit without touching the checkbox marks the alarm as reviewed.
        /// </summary>
        public bool Reviewed { get; set; } = true;
        public string AlarmNote { get; set; } = string.Empty;
        /// <summary>
        /// Rebuilt on each submit attempt, so messages from an earlier attempt never carry over.
        /// </summary>
        public List<string> Errors { get ; private set; } = new List<string>();
        /// <summary>
        /// Set while a submit is in progress; it also drives the Submit button's Loading state.
        /// </summary>
        public bool Submitting { get; private set; }

        /// <summary>
        /// Validates that note is not empty then proceeds to submit note
        /// </summary>
        /// <returns></returns>
        public async Task HandleSubmit()
        {
            // Ignores clicks that arrive while an earlier submit is still running.
            if (Submitting)
            {
                return;
            }

            Submitting = true;
            // Rendering here shows the loading state before validation and the awaited callback
            // run.
            StateHasChanged();

            Errors = new List<string>();

            // A note made only of spaces counts as empty.
            if (string.IsNullOrWhiteSpace(AlarmNote))
            {
                Errors.Add("A valid note is required.");
            }

            if (Errors.Any())
            {
                // Clearing the flag on failure lets the user correct the note and submit again.
                Submitting = false;
                StateHasChanged();

                MessageService.ShowErrors(Errors);

                return;
            }

            // Submitting is not cleared after the callback, so once a valid note has been handed
            // off, this instance ignores further submits.
            await OnSubmit.InvokeAsync((Alarm, AlarmNote, Reviewed));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "MinWidth", "350px");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            // With the built-in close button hidden, Cancel is the only way to dismiss the dialog
            // from inside it.
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-flex tw-space-x-2 tw-items-center tw-justify-between");

                header.OpenElement(8, "div");
                header.AddContent(9, "Alarm ID - ");
                // Alarm is a required parameter and is read directly here.
                header.AddContent(10, Alarm.AlarmId);
                header.CloseElement();

                header.OpenElement(12, "div");
                header.AddContent(13, StageName);
                header.CloseElement();

                header.CloseElement();
            }));
            builder.AddAttribute(14, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(15, "div");
                body.AddAttribute(16, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-4 tw-overflow-hidden");

                body.OpenComponent<CaseStageDetails>(17);
                body.AddComponentParameter(18, "Alarm", Alarm);
                body.AddComponentParameter(19, "CaseView", CaseView);
                body.AddComponentParameter(20, "Investigation", Investigation);
                // The details view receives this dialog's DetailColumns under its own
                // DetailsColumns name, and from it the user can open the full case dialog.
                body.AddComponentParameter(21, "DetailsColumns", DetailColumns);
                body.CloseComponent();

                body.OpenComponent<ValdetorSimpleInputTextArea>(23);
                body.AddComponentParameter(24, "LabelText", "Notes");
                body.AddComponentParameter(25, "Rows", (int?)16);
                body.AddComponentParameter(26, "Value", AlarmNote);
                // Each edit stores the text in AlarmNote, which HandleSubmit then validates.
                body.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { AlarmNote = value; }));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.AddAttribute(28, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(29, "div");
                footer.AddAttribute(30, "class", "tw-w-full tw-flex tw-space-x-2 tw-items-center tw-justify-between");

                footer.OpenComponent<ValdetorSimpleInputCheckbox>(31);
                footer.AddComponentParameter(32, "LabelText", "Set To Reviewed");
                footer.AddComponentParameter(33, "Value", Reviewed);
                footer.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { Reviewed = value; }));
                footer.CloseComponent();

                footer.OpenElement(36, "div");
                footer.AddAttribute(37, "class", "tw-flex-1 tw-flex tw-space-x-2 tw-justify-end");

                footer.OpenComponent<SuperButton>(38);
                footer.AddComponentParameter(39, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(40, "ButtonClassColor", "danger");
                footer.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
                footer.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, "Cancel")));
                footer.CloseComponent();

                footer.OpenComponent<SuperButton>(45);
                footer.AddComponentParameter(46, "Loading", Submitting);
                // HandleSubmit is wired as an async callback, so the Loading state set inside it
                // renders while OnSubmit is awaited.
                footer.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                footer.AddAttribute(48, "ChildContent", (RenderFragment)(content => content.AddContent(49, "Submit")));
                footer.CloseComponent();

                footer.CloseElement();

                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

    }
}
