using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    /// <summary>
    /// Generates a synthetic event log shaped like the source dataset (its activities, variants,
    /// durations and attribute distributions) with the number of cases asked for, and downloads it
    /// as a CSV file that can be uploaded as a dataset of its own.
    /// </summary>
    public class GenerateSyntheticDataDialog : ComponentBase
    {
        [Parameter]
        public TblDataset SourceDataset { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ExportDataService ExportDataService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        private readonly SyntheticDataGenerator.Options _options = new();

        private bool _generating;

        private string _status;

        private async Task GenerateAsync()
        {
            _generating = true;
            try
            {
                var tenant = DbService.Database.Tenants.GetTenantFromProjectId(SourceDataset.ProjectId);
                var log = await DatasetReadHelper.LoadSuperLogAsync(tenant, SourceDataset);
                var result = await Task.Run(() => new SyntheticDataGenerator().Generate(log.CaseView, _options));
                if (!result.Success)
                {
                    MessageService.ShowError(result.ErrorMessage);
                    return;
                }
                _status = L["Dataset.Synthetic.Generated", result.CasesGenerated, result.EventsGenerated].Value;
                await ExportDataService.Download(result.CsvData, $"{Path.GetFileNameWithoutExtension(SourceDataset.DatasetName)}_synthetic.csv");
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
            finally
            {
                _generating = false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "35%");
            builder.AddComponentParameter(3, "OnCloseDialog", OnClose);
            builder.AddComponentParameter(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "div");
                header.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(7, L["Dataset.Synthetic.Title", SourceDataset?.DatasetName].Value);
                header.CloseElement();
            }));
            builder.AddComponentParameter(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-flex tw-flex-col tw-space-y-3 tw-text-sm tw-font-Poppins");
                body.OpenElement(11, "label");
                body.AddContent(12, L["Dataset.Synthetic.NumberOfCases"].Value);
                body.OpenElement(13, "input");
                body.AddAttribute(14, "type", "number");
                body.AddAttribute(15, "min", "1");
                body.AddAttribute(16, "class", "tw-ml-2 tw-border tw-rounded tw-p-1");
                body.AddAttribute(17, "value", BindConverter.FormatValue(_options.NumberOfCases));
                body.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => _options.NumberOfCases = value, _options.NumberOfCases));
                body.CloseElement();
                body.CloseElement();
                body.OpenElement(19, "label");
                body.OpenElement(20, "input");
                body.AddAttribute(21, "type", "checkbox");
                body.AddAttribute(22, "class", "tw-mr-2");
                body.AddAttribute(23, "checked", BindConverter.FormatValue(_options.PreserveActivityNames));
                body.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => _options.PreserveActivityNames = value, _options.PreserveActivityNames));
                body.CloseElement();
                body.AddContent(25, L["Dataset.Synthetic.PreserveActivityNames"].Value);
                body.CloseElement();
                if (_status != null)
                {
                    body.OpenElement(26, "div");
                    body.AddContent(27, _status);
                    body.CloseElement();
                }
                body.CloseElement();
            }));
            builder.AddComponentParameter(28, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(29, "div");
                footer.AddAttribute(30, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
                footer.OpenElement(31, "button");
                footer.AddAttribute(32, "class", "tw-px-3 tw-py-1 tw-rounded tw-border tw-text-xs tw-font-bold");
                footer.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
                footer.AddContent(34, L["Action.Close"].Value);
                footer.CloseElement();
                footer.OpenElement(35, "button");
                footer.AddAttribute(36, "class", "tw-px-3 tw-py-1 tw-rounded tw-bg-primary tw-text-white tw-text-xs tw-font-bold");
                footer.AddAttribute(37, "disabled", _generating);
                footer.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
                footer.AddContent(39, L["Dataset.Synthetic.Generate"].Value);
                footer.CloseElement();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
