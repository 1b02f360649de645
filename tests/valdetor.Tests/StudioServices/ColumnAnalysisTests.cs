using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Shared.Services.ColumnAnalysis;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// Dataset onboarding's first two steps as the web site registers them: the CSV analysis
/// detects each column's type and blanks, the column selection names case id, activity and time.
/// </summary>
public sealed class ColumnAnalysisTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("valdetor-csv-").FullName;
    private readonly ServiceProvider _services = new ServiceCollection()
        .AddLogging()
        .AddScoped<CsvAnalysisService>()
        .AddScoped<LlmColumnSelectionService>()
        .AddScoped<ColumnSelectionService>()
        .BuildServiceProvider();

    private string Csv(string text)
    {
        var path = Path.Combine(_dir, $"{Guid.NewGuid():N}.csv");
        File.WriteAllText(path, text);
        return path;
    }

    private const string SmallLog =
        "CaseId,Activity,Timestamp,Resource\n" +
        "C1,Create,2024-03-01 08:00:00,Ann\n" +
        "C1,Approve,2024-03-01 09:30:00,\n" +
        "C2,Create,2024-03-02 10:00:00,Bob\n" +
        "C2,Pay,2024-03-03 11:15:00,\n";

    [Fact]
    public async Task Small_csv_gives_column_types_and_blanks_and_the_case_activity_time_columns()
    {
        var analysis = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv(SmallLog), CancellationToken.None);

        Assert.False(analysis.HasError, analysis.ErrorMessage);
        Assert.Equal(new[] { "CaseId", "Activity", "Timestamp", "Resource" }, analysis.Columns.Select(c => c.Name));
        Assert.True(analysis.Columns.Single(c => c.Name == "Timestamp").IsDateTime);
        Assert.True(analysis.Columns.Single(c => c.Name == "Activity").IsString);
        Assert.Equal(2, analysis.Columns.Single(c => c.Name == "Resource").NullCount);
        Assert.True(analysis.IsValidForProcessMining);

        var selection = await _services.GetRequiredService<ColumnSelectionService>().SelectColumnsAsync(analysis.Columns, analysis.SampleRows);
        Assert.True(selection.IsComplete);
        Assert.Equal(("CaseId", "Activity", "Timestamp", "Resource"),
            (selection.CaseIdColumn, selection.ActivityColumn, selection.TimestampColumn, selection.ResourceColumn));
    }

    [Fact]
    public async Task Unnamed_columns_are_chosen_by_type_when_no_llm_answers()
    {
        var csv = "Ticket,Step,When\nT1,Open,2024-03-01 08:00:00\nT1,Close,2024-03-01 09:00:00\n";
        var analysis = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv(csv), CancellationToken.None);

        var selection = await _services.GetRequiredService<ColumnSelectionService>().SelectColumnsAsync(analysis.Columns, analysis.SampleRows);

        Assert.Equal(("Ticket", "Step", "When"), (selection.CaseIdColumn, selection.ActivityColumn, selection.TimestampColumn));
        Assert.True(selection.TimestampConfidence < 100);
    }

    [Fact]
    public async Task A_log_without_a_time_column_or_an_empty_or_missing_file_is_refused()
    {
        var analysis = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv("CaseId,Activity\nC1,Create\nC2,Pay\n"), CancellationToken.None);
        Assert.False(analysis.IsValidForProcessMining);
        Assert.Contains("No date/time columns", analysis.ValidationErrorMessage);
        var selection = await _services.GetRequiredService<ColumnSelectionService>().SelectColumnsAsync(analysis.Columns, analysis.SampleRows);
        Assert.True(selection.HasError);

        var empty = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv(""), CancellationToken.None);
        Assert.True(empty.HasError || !empty.IsValidForProcessMining);

        var missing = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Path.Combine(_dir, "none.csv"), CancellationToken.None);
        Assert.True(missing.HasError);
        Assert.Equal("CSV file not found", missing.ErrorMessage);
    }

    [Fact]
    public async Task The_activity_falls_back_to_a_column_other_than_the_named_case_column()
    {
        var csv = "Note,CaseId,When\nOpen,C1,2024-03-01 08:00:00\nClose,C2,2024-03-01 09:00:00\n";
        var analysis = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv(csv), CancellationToken.None);

        var selection = await _services.GetRequiredService<ColumnSelectionService>().SelectColumnsAsync(analysis.Columns, analysis.SampleRows);

        Assert.Equal(("CaseId", "Note", "When"), (selection.CaseIdColumn, selection.ActivityColumn, selection.TimestampColumn));
    }

    [Fact]
    public async Task A_log_with_a_time_column_but_no_text_column_is_not_valid_for_process_mining()
    {
        var analysis = await _services.GetRequiredService<CsvAnalysisService>().AnalyzeCsvAsync(Csv("Amount,When\n1,2024-03-01 08:00:00\n2,2024-03-02 08:00:00\n"), CancellationToken.None);

        Assert.False(analysis.IsValidForProcessMining);
        Assert.Contains("No text columns", analysis.ValidationErrorMessage);
    }

    public void Dispose()
    {
        _services.Dispose();
        Directory.Delete(_dir, true);
    }
}
