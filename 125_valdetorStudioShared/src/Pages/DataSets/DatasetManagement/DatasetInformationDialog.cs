using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    /// <summary>
    /// Shows a dataset's stored details: name, description, source file, column roles and dates.
    /// </summary>
    public class DatasetInformationDialog : ComponentBase
    {
        [Parameter]
        public TblDataset Dataset { get; set; }

        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback OnCloseDialog { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        private IEnumerable<(string Label, string Value)> GetRows()
        {
            yield return (L["Dataset.Info.Name"].Value, Dataset.DatasetName);
            yield return (L["Dataset.Info.Description"].Value, Dataset.DatasetDescription);
            yield return (L["Dataset.Info.OriginalFile"].Value, Dataset.OriginalFileName);
            yield return (L["Dataset.Info.OriginalFileSize"].Value, Dataset.OriginalFileSize?.ToString("N0"));
            yield return (L["Dataset.Info.Source"].Value, Dataset.Source);
            yield return (L["Dataset.Info.ProcessName"].Value, Dataset.ProcessName);
            yield return (L["Dataset.Info.CaseIdColumn"].Value, Dataset.CaseIdColumnName);
            yield return (L["Dataset.Info.ActivityColumn"].Value, Dataset.ActivityColumnName);
            yield return (L["Dataset.Info.TimeColumn"].Value, Dataset.TimeColumnName);
            yield return (L["Dataset.Info.StartTimeColumn"].Value, Dataset.BeginTimeColumnName);
            yield return (L["Dataset.Info.ResourceColumn"].Value, Dataset.ResourceColumnName);
            yield return (L["Dataset.Info.DateCreated"].Value, Dataset.DateCreated.ToString("g"));
            yield return (L["Dataset.Info.DateModified"].Value, Dataset.DateModified?.ToString("g"));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible || Dataset == null)
            {
                return;
            }
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "40%");
            builder.AddComponentParameter(3, "OnCloseDialog", OnCloseDialog);
            builder.AddComponentParameter(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "div");
                header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(7, L["Dataset.Info.Title"].Value);
                header.CloseElement();
            }));
            builder.AddComponentParameter(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-grid tw-grid-cols-2 tw-gap-2 tw-text-sm tw-font-Poppins");
                foreach (var (label, value) in GetRows())
                {
                    body.OpenElement(11, "div");
                    body.AddAttribute(12, "class", "tw-font-medium");
                    body.AddContent(13, label);
                    body.CloseElement();
                    body.OpenElement(14, "div");
                    body.AddContent(15, value);
                    body.CloseElement();
                }
                body.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
