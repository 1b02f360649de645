using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Pages.Notebook.Components;

namespace valdetor.Tests.StudioPages;

/// <summary>The block panel menu's edit, data, export and add-value items on an analysis' calculator blocks.</summary>
public partial class NotebookPageTests
{
    [Fact]
    public async Task The_block_menu_shows_and_exports_the_blocks_data_and_opens_each_value_selector()
    {
        var investigation = await LatePayments();
        investigation.AddBlock(new CalculatorBlock("Cases", new CalculatorCaseCount()), false);
        investigation.AddBlock(new CalculatorBlock("Activities", new CalculatorActivityFrequency()), false);
        investigation.MainNotebook.ExecuteAll();
        var bus = Services.GetRequiredService<ISessionBus>();
        ShowDataDialogEvent? shown = null;
        var selectors = new List<string>();
        bus.Subscribe<ShowDataDialogEvent>(e => shown = e);
        bus.Subscribe<OpenBlockEditorEvent>(e => selectors.Add(e.SelectedMapperOperatorName));
        var download = JSInterop.SetupModule("./_content/valdetor/Studio.ExportData/js/exportDataService.js");
        download.SetupVoid("downloadExportFile", _ => true).SetVoidResult();
        var cut = Render<NotebookWrapperComponent>(p => p.AddCascadingValue(state).Add(x => x.Notebook, investigation.MainNotebook));
        // The dropdown stays open until it loses the focus, as a browser's click elsewhere does.
        void Pick(int block, string item)
        {
            cut.WaitForAssertion(() => cut.FindAll("[id^=dropdown-trigger-]")[block].Click());
            cut.WaitForAssertion(() => cut.FindAll("div.tw-px-3.tw-font-bold").First(d => d.TextContent.Trim() == item).ParentElement!.Click());
            cut.FindAll("[id^=dropdown-trigger-]")[block].ParentElement!.Blur();
        }

        Pick(0, "Edit");
        Pick(0, "Show data");
        Pick(1, "Export data");
        Pick(0, "Add single value");
        Pick(1, "Add single value");
        Pick(1, "Add multi value");

        Assert.Equal(3, shown?.CaseView.Rows.Count());
        cut.WaitForAssertion(() => Assert.StartsWith("Activities-", (string)download.Invocations["downloadExportFile"].Single().Arguments[0]!));
        Assert.Equal(["CalculatorCaseCount", "SelectorSingleValue", "SelectorDatatable", "SelectorMultiColumns"], selectors);
        Assert.Empty(errors);
    }
}
