using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Components.AIProjectWizard.Steps;
using valdetor.Studio.Shared.Services.ColumnAnalysis;

namespace valdetor.Tests.StudioComponents;

// The AI project wizard's setup step: the CSV analysis detects the columns, the column selection
// recommends case id, activity and time, and the step shows them (services as 128 Program registers them).
public class DatasetOnboardingColumnsTests : BunitContext
{
    public DatasetOnboardingColumnsTests()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddScoped<CsvAnalysisService>();
        Services.AddScoped<LlmColumnSelectionService>();
        Services.AddScoped<ColumnSelectionService>();
    }

    private static string WriteCsv(string text)
    {
        var path = Path.Combine(Path.GetTempPath(), $"onboarding-{Guid.NewGuid():N}.csv");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task Small_csv_gets_its_columns_detected_and_case_activity_time_recommended()
    {
        var path = WriteCsv("OrderId,Step,EventTime,Clerk\n" +
                            "A1,Create order,2024-01-02 08:00:00,Ann\n" +
                            "A1,Ship order,2024-01-03 09:30:00,Bob\n" +
                            "A2,Create order,2024-01-04 10:15:00,Ann\n");
        var analysis = await Services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(path, CancellationToken.None);
        var state = new AIProjectWizardState { DetectedColumns = analysis.Columns, SampleRows = analysis.SampleRows, TotalRowCount = analysis.TotalRowCount };
        state.ApplyColumnSelection(await Services.GetRequiredService<ColumnSelectionService>().SelectColumnsAsync(state.DetectedColumns, state.SampleRows));

        var cut = Render<ProjectSetupStep>(p => p.Add(x => x.State, state));

        Assert.Equal(new[] { "OrderId", "Step", "EventTime", "Clerk" }, analysis.Columns.Select(c => c.Name));
        Assert.True(analysis.Columns[2].IsDateTime);
        var selects = cut.FindAll("select");
        Assert.Equal(new[] { "OrderId", "Step", "EventTime" }, selects.Take(3).Select(s => s.QuerySelector("option[selected]")?.GetAttribute("value")));
        // Timestamp offers only the date-time column, Activity only text columns.
        Assert.Single(selects[2].QuerySelectorAll("option"));
        Assert.DoesNotContain(selects[1].QuerySelectorAll("option"), o => o.GetAttribute("value") == "EventTime");
        Assert.True(state.HasValidColumnMapping);
        File.Delete(path);
    }

    [Fact]
    public async Task Empty_file_is_refused_with_the_missing_timestamp_message()
    {
        var path = WriteCsv("");
        var analysis = await Services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(path, CancellationToken.None);

        // The wizard shows the validation message in place of the column mapping.
        var cut = Render<ProjectSetupStep>(p => p
            .Add(x => x.State, new AIProjectWizardState())
            .Add(x => x.ErrorMessage, analysis.ValidationErrorMessage));

        Assert.False(analysis.HasError);
        Assert.False(analysis.IsValidForProcessMining);
        Assert.Empty(analysis.Columns);
        Assert.Empty(cut.FindAll("select"));
        Assert.Contains("No date/time columns", cut.Markup);
        File.Delete(path);
    }
}
