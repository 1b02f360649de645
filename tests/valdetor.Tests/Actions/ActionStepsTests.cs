using System.IO.Compression;
using System.Text.Json;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Helpers;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.IO.Common;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.Actions;

/// <summary>
/// An action's steps as the runner builds them (ActionStepFactory from the stored type name and
/// settings) and runs them (ValdetorAction).
/// </summary>
public class ActionStepsTests
{
    private static readonly string Parameters = JsonSerializer.Serialize(new ExecutionParameters { TenantInfo = new TenantInfo { Id = Guid.NewGuid(), Name = "acme" } });

    // Three cases; the notebook counts them and holds one filter block without a filter (an error).
    private static ValdetorActionData ActionData()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var caseId in new[] { "C1", "C2", "C3" })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Create");
            eventRow.SetValue("Time", new DateTime(2024, 3, 1));
        }
        log.FinishTables();
        var investigation = new ValdetorInvestigation("Purchases", log);
        investigation.AddBlock(new FilterBlock { Title = "Empty" }, false);
        investigation.AddBlock(new CalculatorBlock("Cases", new CalculatorCaseCount()), false);
        investigation.MainNotebook.ExecuteAll();
        return new ValdetorActionData { ExecutionId = Guid.NewGuid(), ActionId = Guid.NewGuid(), ActionName = "Nightly", NotebookList = new() { investigation.MainNotebook } };
    }

    [Fact]
    public async Task ActionWithSteps_RunsThem_AndSavesThePackageOfItsNotebooks()
    {
        var steps = new List<ActionStepBase>
        {
            ActionStepFactory.Generate("ActionStepValdetorError", "{\"ErrorType\":\"Disabled\"}", "does nothing"),
            ActionStepFactory.Generate("ActionStepSavePackage", "{}", "package"),
        };
        var data = ActionData();

        var result = await new ValdetorAction(steps).Execute(data, Parameters);

        Assert.False(result.HasError, result.GetCombinedErrorMessage());
        Assert.Equal(2, result.StepResultList.Count);
        var zip = Path.Combine(IOHelper.GetTempValdetorMyPath("ActionExecutions"), $"{data.ExecutionId}.zip");
        Assert.Contains(zip, result.StepResultList[1].Notes);
        using var archive = ZipFile.OpenRead(zip);
        using var infoStream = archive.Entries.Single(e => e.Name == "ActionExecutionInfo.json").Open();
        var info = JsonSerializer.Deserialize<ActionExecutionInfo>(infoStream)!;
        var notebook = Assert.Single(info.NotebookInfoList);
        var block = Assert.Single(notebook.Blocks);
        Assert.Equal("Cases", block.BlockTitle);
        Assert.Equal(new[] { "Value.txt" }, block.OutputFiles);
        var value = archive.Entries.Single(e => e.FullName.Replace('\\', '/').EndsWith($"Notebooks/{notebook.NotebookId}/Blocks/{block.BlockId}/Value.txt"));
        using var reader = new StreamReader(value.Open());
        Assert.Equal("3", reader.ReadToEnd());
    }

    [Fact]
    public void Package_SkipsABlockWithAnError_AndCountsIt()
    {
        var result = NotebookPackageHelper.SaveActionData(ActionData(), new TenantInfo { Id = Guid.NewGuid(), Name = "acme" });

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(1, result.SkippedBlocks);
        Assert.Contains("Empty", Assert.Single(result.Warnings));
        Assert.True(File.Exists(Path.Combine(result.WorkingDirectory, "ActionExecutionInfo.json")));
    }

    [Fact]
    public async Task FailingStep_StopsTheAction_WithItsErrorLogged()
    {
        var steps = new List<ActionStepBase>
        {
            ActionStepFactory.Generate("ActionStepValdetorError", "{\"ErrorType\":\"LoggedError\"}"),
            ActionStepFactory.Generate("ActionStepSavePackage", "{}"),
        };

        var result = await new ValdetorAction(steps).Execute(ActionData(), Parameters);

        var failed = Assert.Single(result.StepResultList);
        Assert.Equal("This has an error", result.GetCombinedErrorMessage());
        Assert.Contains(failed.Logger.LogRowList, r => r.LogType == LogTypeEnum.Error && r.Message.Contains("Predefined error message"));
    }

    [Fact]
    public async Task ThrowingStep_BecomesAFailedResult()
    {
        var step = ActionStepFactory.Generate("ActionStepValdetorError", "{\"ErrorType\":\"UnhandledException\"}", "boom");

        var result = await new ValdetorAction(new List<ActionStepBase> { step }).Execute(ActionData(), Parameters);

        Assert.True(result.HasError);
        Assert.Contains("Error executing action: boom (ActionStepValdetorError), Predefined unhandled exception", result.GetCombinedErrorMessage());
    }

    [Fact]
    public async Task PythonScriptStep_WhoseScriptRaises_Fails()
    {
        var step = new valdetor.Engine.Actions.Steps.ActionStepPythonScript { DockerImage = "LOCAL=python3", PythonScript = "raise ValueError('bad table')" };

        var result = await step.Execute(ActionData(), Parameters);

        Assert.True(result.HasError);
    }

    [Fact]
    public async Task SavePackage_WithoutATenant_IsAnError_AndUnknownStepTypesAreRefused()
    {
        var result = await new ActionStepSavePackage().Execute(ActionData(), "{}");

        Assert.Equal("A tenant cannot be null", result.ErrorMessage);
        Assert.Throws<ArgumentException>(() => ActionStepFactory.Generate("NoSuchActionStep"));
    }
}
