using System.Xml.Linq;
using valdetor.Engine.Algorithm;
using valdetor.Engine.FilterAndCalculator.Calculator.BPMN;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.FilterAndCalculator;

public class DiscoveryCalculatorTests
{
    private static readonly XNamespace Bpmn = "http://www.omg.org/spec/BPMN/20100524/MODEL";

    // One case per trace; each letter is an activity, an hour apart.
    private static SuperCaseView View(params string[] traces)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(traces.Length);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(traces.Sum(t => t.Length));
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        for (int c = 0; c < traces.Length; c++)
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", "C" + c);
            for (int e = 0; e < traces[c].Length; e++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", traces[c][e].ToString());
                eventRow.SetValue("Time", new DateTime(2024, 1, 1).AddDays(c).AddHours(e));
            }
        }
        log.FinishTables();
        return log.CaseView;
    }

    private static BpmnOutput SplitMiner(SuperCaseView view, double eta = 0.4) =>
        new CalculatorBpmn { DiscoveryAlgorithm = DiscoveryAlgorithmEnum.SplitMiner, Eta = eta }.Calculate(view);

    [Fact]
    public void SplitMinerFindsParallelActivitiesAndASelfLoop()
    {
        var output = SplitMiner(View("abcd", "acbd", "abcd", "acbd", "abbcd", "acbd"));

        var process = XDocument.Parse(output.BpmnXml).Descendants(Bpmn + "process").Single();
        Assert.Equal(new[] { "a", "b", "c", "d" }, process.Elements(Bpmn + "task").Select(t => (string)t.Attribute("name")).Order());
        // b and c follow each other both ways about equally often: an AND split after a and an AND
        // join before d; b repeating itself sits between two XOR gates.
        Assert.Equal(2, process.Elements(Bpmn + "parallelGateway").Count());
        Assert.Equal(2, process.Elements(Bpmn + "exclusiveGateway").Count());
        Assert.Contains("1 concurrent pair(s) of activities.", output.InfoMessages);
        Assert.Contains("Self-loops: b.", output.InfoMessages);
    }

    [Fact]
    public void SplitMinerLeavesOutArcsBelowTheEtaPercentile()
    {
        var traces = new[] { "abd", "abd", "abd", "acd", "acd", "acd", "ad" };

        Assert.Contains("1 infrequent arc(s) left out.", SplitMiner(View(traces), eta: 0.5).InfoMessages);
        Assert.DoesNotContain(SplitMiner(View(traces), eta: 0).InfoMessages, m => m.Contains("left out"));
    }

    [Fact]
    public void SplitMinerOnAnEmptyViewGivesNoModelAndSaysWhy()
    {
        var output = SplitMiner(View());

        Assert.True(string.IsNullOrEmpty(output.BpmnXml));
        Assert.Contains("The case view has no events, so no model was discovered.", output.WarningMessages);
    }

    [Fact]
    public void ProcessMapLaysOutSimilarVariantsTogetherWhenSortedByCluster()
    {
        var view = View("axd", "abd", "abd", "abcd", "abd");
        string[] Activities(VariantSortMethodEnum sort) =>
            new CalculatorProcessMap { VariantSortMethod = sort }.Calculate(view).Layout.Nodes
                .Where(n => n.NodeType == valdetor.Engine.ProcessMap.NodeTypeEnum.Activity).Select(n => n.Name).ToArray();

        Assert.Equal(new[] { "a", "b", "d", "c", "x" }, Activities(VariantSortMethodEnum.Cluster));
        Assert.Equal(new[] { "a", "b", "d", "x", "c" }, Activities(VariantSortMethodEnum.FrequencySimple));
    }
}
