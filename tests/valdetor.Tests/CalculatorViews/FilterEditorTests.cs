using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.FilterViews.Attribute.Attribute;
using valdetor.Shared.Services;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

/// <summary>
/// The attribute filter editor as the notebook opens it on a filter block: inside its editor
/// wrapper, whose Update validates the editor and hands back the block with the edited filter.
/// </summary>
public sealed class FilterEditorTests : BunitContext
{
    private readonly List<string> shownErrors = new();

    public FilterEditorTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x), OnShowError = x => shownErrors.Add(x.text + x.ex) });
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton<ClipboardService>();
        Services.AddLogging();
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // Opens the editor on a filter keeping the cases whose id begins with C1, types the value
    // and presses Update; returns the blocks the wrapper handed on.
    private List<BaseBlock> EditValue(string value)
    {
        var block = new FilterBlock
        {
            Title = "Case filter",
            Filter = new FilterAttribute { ColumnName = "CaseId", CompareMethod = CompareMethodEnum.BeginsWith, CompareValue = "C1" }
        };
        var updated = new List<BaseBlock>();
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(FilterAttributeEditor))
            .Add(x => x.OperatorType, typeof(FilterAttribute))
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView)
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, block)
            .Add(x => x.OnUpdate, b => updated.Add(b)));

        cut.FindAll("input[type=text]").Last().Change(value);
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();
        cut.WaitForAssertion(() => Assert.True(updated.Count > 0 || shownErrors.Count > 0));
        return updated;
    }

    [Fact]
    public void Attribute_filter_editor_builds_the_filter_that_keeps_the_matching_cases()
    {
        var updated = EditValue("C3");

        var filter = Assert.IsType<FilterAttribute>(((FilterBlock)Assert.Single(updated)).Filter);
        Assert.Equal(new[] { "C3" }, filter.Filter(SmallLogs.ThreeCases().CaseView).Rows.Select(r => r.CaseIdString));
        Assert.Empty(shownErrors);
    }

    [Fact]
    public void Attribute_filter_editor_refuses_an_empty_value()
    {
        var updated = EditValue("");

        Assert.Empty(updated);
        Assert.Equal(new[] { "Entered value is not the correct format for Column : CaseId." }, shownErrors);
    }
}
