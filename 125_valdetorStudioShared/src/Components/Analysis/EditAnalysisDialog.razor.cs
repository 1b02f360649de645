using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Analysis
{
    /// <summary>
    /// Edits an analysis' name and description from the investigation's analysis list. The close
    /// callback gets true once the analysis was saved, false when the dialog was left.
    /// </summary>
    public class EditAnalysisDialog : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter] public ValdetorInvestigation Investigation { get; set; }

        [Parameter] public ValdetorNotebook Analysis { get; set; }

        [Parameter] public EventCallback<bool> OnCloseDialog { get; set; }

        private string Name { get; set; }

        private string Description { get; set; }

        protected override void OnInitialized()
        {
            Name = Analysis?.Name;
            Description = Analysis?.Description;
        }

        private async Task Save()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                MessageService.ShowError("Analysis Name cannot be empty.");
                return;
            }
            try
            {
                Analysis.Name = Name;
                Analysis.Description = Description;
                Analysis.ModifiedByUserId = ApplicationState.GetCurrentUserId();
                ApplicationState.SaveNotebook(Analysis);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                return;
            }
            await OnCloseDialog.InvokeAsync(true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnCloseDialog.InvokeAsync(false)));
            builder.AddAttribute(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "div");
                header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(7, L["Notebook.EditAnalysis"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");
                body.OpenComponent<ValdetorSimpleInputText>(11);
                body.AddComponentParameter(12, "LabelText", L["Notebook.AnalysisName"].Value);
                body.AddComponentParameter(13, "PlaceHolderText", L["Notebook.EnterAnalysisName"].Value);
                body.AddComponentParameter(14, "Value", Name);
                body.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Name = value; }));
                body.CloseComponent();
                body.OpenComponent<ValdetorSimpleInputTextArea>(16);
                body.AddComponentParameter(17, "LabelText", L["Notebook.AnalysisDescription"].Value);
                body.AddComponentParameter(18, "Rows", (int?)6);
                body.AddComponentParameter(19, "PlaceHolderText", L["Notebook.EnterAnalysisDescription"].Value);
                body.AddComponentParameter(20, "Value", Description);
                body.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Description = value; }));
                body.CloseComponent();
                body.CloseElement();
            }));
            builder.AddAttribute(22, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(23, "div");
                footer.AddAttribute(24, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footer.OpenComponent<SuperButton>(25);
                footer.AddComponentParameter(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseDialog.InvokeAsync(false)));
                footer.AddComponentParameter(27, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(28, "ButtonClassColor", "danger");
                footer.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(30, L["Action.Cancel"].Value)));
                footer.CloseComponent();
                footer.OpenComponent<SuperButton>(31);
                footer.AddComponentParameter(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                footer.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddContent(34, L["Action.Save"].Value)));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
