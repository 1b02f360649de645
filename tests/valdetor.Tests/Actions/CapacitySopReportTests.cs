using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.ActionSteps.AIReports.CapacityReport;
using valdetor.Studio.ActionSteps.AIReports.Sop;

namespace valdetor.Tests.Actions;

public class CapacitySopReportTests
{
    private static readonly DateTime Day = new(2024, 3, 1); // a Friday

    // Rows of case id, case attribute Room, activity, resource and minutes after 08:00 of Day.
    private static SuperLog BuildLog(params (string CaseId, string Room, string Activity, string Resource, int Minute)[] rows) => BuildLog("Room", rows);

    private static SuperLog BuildLog(string caseColumn, params (string CaseId, string Room, string Activity, string Resource, int Minute)[] rows)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn(caseColumn, TypeEnum.String);
        log.CaseTable.AddColumn("Variant", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Timestamp", TypeEnum.DateTime);
        log.EventTable.AddColumn("Resource", TypeEnum.String);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Timestamp", "Activity", "Resource", "", "");

        var cases = new Dictionary<string, SuperCaseRow>();
        foreach (var (caseId, room, activity, resource, minute) in rows)
        {
            if (!cases.TryGetValue(caseId, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", caseId);
                caseRow.SetValue(caseColumn, room);
                cases.Add(caseId, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Resource", resource);
            eventRow.SetValue("Timestamp", Day.AddHours(8).AddMinutes(minute));
        }
        log.FinishTables();
        return log;
    }

    // Three theatre cases: P1 and P2 in room 1, P3 in room 2 with its End logged before its Start.
    private static SuperLog TheatreLog() => BuildLog(
        ("P1", "1", "In", "Ann", 0), ("P1", "1", "Start", "Bob", 30), ("P1", "1", "End", "Bob", 90), ("P1", "1", "Out", "Ann", 120),
        ("P2", "1", "In", "Ann", 120), ("P2", "1", "Start", "Bob", 140), ("P2", "1", "End", "Bob", 180), ("P2", "1", "Out", "Ann", 210),
        ("P3", "2", "In", "Ann", 60), ("P3", "2", "Start", "Cy", 70), ("P3", "2", "End", "Cy", 50), ("P3", "2", "Out", "Ann", 120));

    private static CapacityReportConfig TheatreConfig() => new()
    {
        ReportTitle = "Theatre capacity",
        ResourceTerm = "Theatre",
        ResourceColumnName = "Room",
        OutResourceActivityName = "Out",
        Steps =
        {
            new CapacityProcessStep { Label = "Setup", FromActivityName = "In", ToActivityName = "Start" },
            new CapacityProcessStep { Label = "Procedure", FromActivityName = "Start", ToActivityName = "End" }
        }
    };

    [Fact]
    public void CapacityReportOnASmallLogGivesStepsUtilizationAndHtml()
    {
        var config = TheatreConfig();
        var output = new CapacityReportComputer().Compute(TheatreLog().CaseView, config);

        Assert.Equal((3, 1, 2), (output.TotalCases, output.TotalWeekdays, output.TotalResources));
        Assert.Equal(new[] { "Theatre 1", "Theatre 2" }, output.ResourceDisplayNames);
        Assert.Equal(90, output.AverageCaseDurationMinutes, 6);
        Assert.Equal(new[] { 20.0, 50.0 }, output.StepKpis.Select(k => k.MedianMinutes));
        // P3's negative procedure step is left out, not counted as a duration.
        Assert.Equal(new[] { 3, 2 }, output.StepDurations.Select(s => s.Count));
        // 210 and 60 busy minutes of a 600-minute operating day.
        Assert.Equal(new[] { 35.0, 10.0 }, output.ResourceUtilizations.Select(u => Math.Round(u.UtilizationPercent, 6)));
        Assert.Equal(22.5, output.OverallUtilizationPercent, 6);

        var html = new CapacityReportHtmlGenerator().GenerateHtml(output, config);
        Assert.Contains("<title>Theatre capacity</title>", html);
        Assert.Contains("3 cases across 2 Theatres", html);
        Assert.Contains("Theatre 2", html);
    }

    [Fact]
    public void CapacityReportNeedsAResourceColumnAndSteps()
    {
        var view = TheatreLog().CaseView;
        Assert.Throws<ArgumentException>(() => new CapacityReportComputer().Compute(view, new CapacityReportConfig { Steps = TheatreConfig().Steps }));
        Assert.Throws<ArgumentException>(() => new CapacityReportComputer().Compute(view, new CapacityReportConfig { ResourceColumnName = "Room" }));
    }

    [Fact]
    public void ResourceFilterDropsOtherResources()
    {
        var config = TheatreConfig();
        config.ResourceFilter.Add("2");
        var output = new CapacityReportComputer().Compute(TheatreLog().CaseView, config);

        Assert.Equal(1, output.TotalCases);
        Assert.Equal(new[] { "2" }, output.Resources);
    }

    [Fact]
    public void SopReportOnASmallLogGivesActivitiesRolesAndFlow()
    {
        var log = BuildLog(
            ("C1", "1", "Create", "Ann", 60), ("C1", "1", "Pay", "Bob", 420), ("C1", "1", "Approve", "Bob", 180),
            ("C2", "1", "Create", "Ann", 120), ("C2", "1", "Approve", "Bob", 180), ("C2", "1", "Pay", "Cy", 600),
            ("C3", "1", "Create", "Ann", 240), ("C3", "1", "Reject", "Bob", 360));
        var extractor = new SopActivityExtractor();

        var activities = extractor.ExtractActivities(log);
        Assert.Equal("Create", activities[0].Name);
        Assert.Equal(new[] { 3, 2, 2, 1 }, activities.Select(a => a.Frequency));
        // Gaps to the next event in time order: 2 h, 1 h and 2 h after Create; 4 h and 7 h after Approve.
        Assert.Equal(TimeSpan.FromMinutes(100), activities[0].AverageDuration);
        Assert.Equal(TimeSpan.FromMinutes(330), activities.Single(a => a.Name == "Approve").AverageDuration);
        Assert.Equal(TimeSpan.Zero, activities.Single(a => a.Name == "Pay").AverageDuration);
        Assert.Equal(("Ann", "Bob"), (activities[0].PrimaryResource, activities.Single(a => a.Name == "Approve").PrimaryResource));

        var roles = extractor.ExtractRoles(log);
        Assert.Equal(new[] { "Bob", "Ann", "Cy" }, roles.Select(r => r.Name));
        Assert.Equal(0.5, roles[0].Percentage);
        Assert.Equal(new[] { "Approve", "Pay", "Reject" }, roles[0].Activities.OrderBy(a => a));

        // The variants named in the dataset (as its saved variant info brings them), and each case's
        // variant kept in the case table's Variant column.
        foreach (var variant in new[] { "Create|Reject", "Create|Approve|Pay" })
            log.VariantInfoList.AddVariantInfo(new SuperVariantInfo { VariantFullString = variant });
        foreach (var caseRow in log.CaseView.Rows)
            caseRow.SetValue("Variant", caseRow.VariantFullString);
        var flow = extractor.ExtractProcessFlow(log);
        Assert.Equal((4, 2), (flow.TotalActivities, flow.TotalVariants));
        Assert.Equal(new[] { "Create", "Approve", "Pay" }, flow.HappyPathActivities);
        Assert.Equal(2.0 / 3, flow.HappyPathPercentage, 6);
        Assert.Equal(new[] { 2, 1 }, flow.TopVariants.Select(v => v.CaseCount));
    }

    [Fact]
    public void ProcedureReportFollowsTheTheatreJourneyPerProcedure()
    {
        // Five HIP cases with surgeries of 60 to 100 minutes and one KNEE case of 50 minutes.
        var rows = new List<(string, string, string, string, int)>();
        for (int i = 0; i < 6; i++)
        {
            var (id, code, surgery) = i < 5 ? ($"H{i}", "HIP", 60 + 10 * i) : ("K1", "KNEE", 50);
            int t = 0;
            foreach (var (activity, gap) in new[] { ("Check-in", 0), ("Anaesthesia Start", 20), ("In Room", 10), ("Surgery Start", 10),
                ("Surgery End", surgery), ("Anaesthesia End", 10), ("Out of Room", 10), ("PACU In", 5), ("PACU Out", 60) })
                rows.Add((id, code, activity, "", t += gap));
        }
        var output = new ProcedureReportComputer().Compute(BuildLog("STANDARD_PROCEDURE_CODE", rows.ToArray()).CaseView);

        Assert.Equal((6, 1, "HIP", 5), (output.TotalCases, output.ProcedureTypeCount, output.MostCommonProcedure, output.MostCommonProcedureCount));
        Assert.Equal(75, output.AvgCaseDurationMinutes, 6);
        Assert.Equal(new double[] { 20, 10, 10, 80, 10, 10, 5, 60 }, output.TimeBreakdown.Single().StepMedians);

        var html = new ProcedureReportHtmlGenerator().GenerateHtml(output, "Procedures");
        Assert.Contains("Time Breakdown by Step", html);
        Assert.Contains("8. Recovery", html);
    }
}
