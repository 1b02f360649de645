using valdetor.Email.Alert.Helpers;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Studio.EmailSender.Helpers;
using valdetor.Studio.EmailSender.Models;
using valdetor.Tests.Database;

namespace valdetor.Tests.Actions;

public class AlertTests
{
    // The alert watches the cases with three events (C1, C2) and fires when more than threshold remain.
    internal static ValdetorNotebook RunAlert(int threshold, int importance)
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var alert = new AlertBlock("Too many long cases", new AlertOperatorCaseCount { CompareMethod = CompareMethodEnum.GreaterThan, CaseCountThreshold = threshold })
        {
            ImportanceScore = importance
        };
        investigation.AddBlock(new FilterBlock("Three events", new FilterEventCountPerCase(3, 3)), false);
        investigation.AddBlock(alert, false);
        investigation.MainNotebook.ExecuteAll();
        return investigation.MainNotebook;
    }

    [Fact]
    public void AnAlertFiresOnALogThatMeetsItsConditionAndNotOnOneThatDoesNot()
    {
        var fired = AlertsGenerator.CreateAlertBody(new[] { RunAlert(1, 80) }, 30, null, Guid.NewGuid(), "Acme");
        var quiet = AlertsGenerator.CreateAlertBody(new[] { RunAlert(2, 80) }, 30, null, Guid.NewGuid(), "Acme");

        var item = Assert.Single(fired!.Data.AlertItems);
        Assert.Equal(("Too many long cases", 2, "High"), (item.Title, item.CaseCount, item.Priority));
        Assert.Equal("Acme", fired.TenantName);
        Assert.Null(quiet);
    }

    [Fact]
    public void AFiredAlertAtOrBelowTheImportanceScoreIsLeftOut()
    {
        Assert.Null(AlertsGenerator.CreateAlertBody(new[] { RunAlert(1, 30) }, 30, null, Guid.NewGuid(), "Acme"));

        var both = AlertsGenerator.CreateAlertBody(new[] { RunAlert(1, 31), RunAlert(1, 101) }, 30, null, Guid.NewGuid(), "Acme");

        Assert.Equal(new[] { "Critical", "Normal" }, both!.Data.AlertItems.Select(a => a.Priority));
    }

    [Fact]
    public void TheAlertJobLogKeepsTheDurationOfAnAction()
    {
        using var database = new SqliteTestDatabase();
        LogHelper.Database = database.AsSystem();
        try
        {
            LogHelper.LogAction("Email sent", new JobRun { AlertJobId = Guid.NewGuid(), JobName = "Weekly", TenantName = "Acme" }, 1500);
        }
        finally
        {
            LogHelper.Database = null;
        }

        using var connection = new Microsoft.Data.Sqlite.SqliteConnection(database.ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT action || '/' || job_name || '/' || duration_milliseconds FROM tbl_alert_actionlog";
        Assert.Equal("Email sent/Weekly/1500", command.ExecuteScalar());
    }
}
