using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Services.Thumbnails;
using valdetor.Shared.Services;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components
{
    /// <summary>
    /// Saves an analysis as a notebook template of the tenant: name, category and description, the
    /// analysis' MCL, and the analysis thumbnail when one was captured. The close callback gets true
    /// once the template was made.
    /// </summary>
    public class SaveAsTemplateNewDialog : ComponentBase
    {
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required TemplateService TemplateService { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter] public ValdetorNotebook Notebook { get; set; }

        [Parameter] public ValdetorInvestigation Investigation { get; set; }

        [Parameter] public EventCallback<bool> OnCloseDialog { get; set; }

        private string Name { get; set; }

        private string Category { get; set; }

        private string Description { get; set; }

        protected override void OnInitialized()
        {
            Name = Notebook?.Name;
            Description = Notebook?.Description;
        }

        private async Task Save()
        {
            try
            {
                var mcl = new MclNotebookWriter(DbService.Database).CreateNotebookMclJson(Notebook.NotebookId);
                var result = TemplateService.CreateTemplate(Name, Description, mcl, Category, true, Investigation?.ProcessName,
                    ApplicationState.GetCurrentTenantId(), ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentUserDisplayName());
                if (!result.IsSuccess)
                {
                    MessageService.ShowError(result.ErrorMessage);
                    return;
                }
                // The analysis thumbnail, when the page captured one, becomes the template's picture.
                var storage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
                var projectName = ApplicationState.GetCurrentTenantName();
                var analysisFilename = ThumbnailService.GetNotebookFilename(Investigation.InvestigationId, Notebook.NotebookId, null);
                if (storage.FileExists(projectName, analysisFilename))
                {
                    TemplateService.UpdateThumbnail(result.Template.NotebookTemplateId, storage.ReadAllBytes(projectName, analysisFilename));
                }
                MessageService.ShowSuccess($"{Name} saved as template.");
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                return;
            }
            await OnCloseDialog.InvokeAsync(true);
        }

        private void AddInput(RenderTreeBuilder body, int seq, string label, string value, Action<string> set, bool area)
        {
            if (area)
            {
                body.OpenComponent<ValdetorSimpleInputTextArea>(seq);
                body.AddComponentParameter(seq + 1, "Rows", (int?)6);
            }
            else
            {
                body.OpenComponent<ValdetorSimpleInputText>(seq + 2);
            }
            body.AddComponentParameter(seq + 3, "LabelText", label);
            body.AddComponentParameter(seq + 4, "Value", value);
            body.AddComponentParameter(seq + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, set));
            body.CloseComponent();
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
                header.AddContent(7, L["Explorer.SaveAsTemplate"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");
                AddInput(body, 20, L["Label.Name"].Value, Name, value => Name = value, false);
                AddInput(body, 30, L["Common.Category"].Value, Category, value => Category = value, false);
                AddInput(body, 40, L["Label.Description"].Value, Description, value => Description = value, true);
                body.CloseElement();
            }));
            builder.AddAttribute(50, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(51, "div");
                footer.AddAttribute(52, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footer.OpenComponent<SuperButton>(53);
                footer.AddComponentParameter(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseDialog.InvokeAsync(false)));
                footer.AddComponentParameter(55, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(56, "ButtonClassColor", "danger");
                footer.AddAttribute(57, "ChildContent", (RenderFragment)(content => content.AddContent(58, L["Action.Cancel"].Value)));
                footer.CloseComponent();
                footer.OpenComponent<SuperButton>(59);
                footer.AddComponentParameter(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                footer.AddAttribute(61, "ChildContent", (RenderFragment)(content => content.AddContent(62, L["Action.Create"].Value)));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
