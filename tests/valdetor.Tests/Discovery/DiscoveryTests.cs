using System.Xml.Linq;
using valdetor.Engine.Discovery.AlphaMiner;
using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.Discovery.PetriNet;

namespace valdetor.Tests.Discovery;

public class DiscoveryTests
{
    private static readonly XNamespace Bpmn = "http://www.omg.org/spec/BPMN/20100524/MODEL";
    private static readonly XNamespace BpmnDi = "http://www.omg.org/spec/BPMN/20100524/DI";

    private static ArrayLog<string> Log(params string[] traces) =>
        new(traces.Select(t => t.Select(c => c.ToString()).ToArray()));

    private static ProcessTreeBaseNode Mine(ArrayLog<string> log) =>
        new FrameworkAlgorithm(log, BPrimeAlgorithm.Calculate).Calculate();

    [Fact]
    public void InductiveMinerFindsSequenceChoiceAndParallel()
    {
        Assert.Equal("Seq(a,XOr(b,c),d)", Mine(Log("abd", "acd")).ToString());

        var tree = (OperatorNode)Mine(Log("abcd", "acbd"));
        Assert.Equal(ProcessOperatorEnum.Seq, tree.Operator);
        var middle = (OperatorNode)tree.Operands.ElementAt(1);
        Assert.Equal(ProcessOperatorEnum.Parallel, middle.Operator);
        Assert.Equal(new[] { "b", "c" }, middle.Operands.Select(o => o.ToString()).Order());
    }

    [Fact]
    public void InductiveMinerMakesALeafOfOneActivityAndAFlowerWithASilentDoPart()
    {
        Assert.Equal("a", InductiveMinerAlgorithm.CalculateFromCaseView(ProcessMapWorkerTests.BuildLog("a", "a").CaseView).ToString());
        Assert.Equal("Loop(~inactive~,a,b,c)", Mine(Log("abc", "bca")).ToString());
    }

    [Fact]
    public void InductiveMinerKeepsAChainedRedoPartTogether()
    {
        Assert.Equal("Loop(a,Seq(b,c))", Mine(Log("a", "abca")).ToString());
    }

    [Fact]
    public void ALoopWithASilentRedoPartRepeatsInItsBpmn()
    {
        var tree = new OperatorNode { Operator = ProcessOperatorEnum.Loop, Operands = new ProcessTreeBaseNode[] { new ActivityNode { Activity = "a" }, new SilentActivityNode() } };
        var xml = tree.ToSuperBpmn().ToBpmn20("Loop").ToXmlString();
        var (net, initial, final) = new BpmnToPetriNetConverter().Convert(xml)!.Value;
        var rows = ProcessMapWorkerTests.BuildLog("aa").CaseView.Rows;

        Assert.True(new PetriNetTokenReplay().ReplayTrace(rows[0], net, initial, final, PetriNetTokenReplay.BuildLabelToTransitionMap(net)).IsFit);
    }

    [Fact]
    public void AlphaMinerFindsTheMaximalPlaces()
    {
        var result = AlphaMinerAlgorithm.Discover(Log("abcd", "acbd", "aed"));

        Assert.Equal(new[] { "a", "b", "c", "d", "e" }, result.Activities.Order());
        Assert.Equal(new[] { "a" }, result.StartActivities);
        Assert.Equal(new[] { "d" }, result.EndActivities);
        Assert.Equal(
            new[] { "p({a},{b,e})", "p({a},{c,e})", "p({b,e},{d})", "p({c,e},{d})" },
            result.Places.Select(p => p.Name).Order());
    }

    [Fact]
    public void AlphaMinerMakesNoPlaceBetweenParallelActivities()
    {
        var result = AlphaMinerAlgorithm.Discover(Log("ab", "ba"));

        Assert.Empty(result.Places);
    }

    [Fact]
    public void DiscoveredModelSerialisesAsBpmn20()
    {
        var xml = Mine(Log("abd", "acd")).ToSuperBpmn().ToBpmn20("Orders").ToXmlString();

        var doc = XDocument.Parse(xml);
        Assert.Equal(Bpmn + "definitions", doc.Root!.Name);
        var process = doc.Root.Element(Bpmn + "process")!;
        Assert.Equal(new[] { "a", "b", "c", "d" }, process.Elements(Bpmn + "task").Select(t => (string)t.Attribute("name")!).Order());
        Assert.Single(process.Elements(Bpmn + "startEvent"));
        Assert.Single(process.Elements(Bpmn + "endEvent"));
        Assert.Equal(2, process.Elements(Bpmn + "exclusiveGateway").Count());

        var ids = process.Elements().Select(e => (string?)e.Attribute("id")).ToHashSet();
        var flows = process.Elements(Bpmn + "sequenceFlow").ToList();
        Assert.NotEmpty(flows);
        Assert.All(flows, f => Assert.Contains((string)f.Attribute("sourceRef")!, ids));
        Assert.All(flows, f => Assert.Contains((string)f.Attribute("targetRef")!, ids));

        var participant = doc.Root.Element(Bpmn + "collaboration")!.Element(Bpmn + "participant")!;
        Assert.Equal("Orders", (string)participant.Attribute("name")!);
        Assert.Equal((string)process.Attribute("id")!, (string)participant.Attribute("processRef")!);
        var plane = doc.Root.Element(BpmnDi + "BPMNDiagram")!.Element(BpmnDi + "BPMNPlane")!;
        Assert.Equal(flows.Count, plane.Elements(BpmnDi + "BPMNEdge").Count());
        Assert.Equal(process.Elements().Count() - flows.Count + 1, plane.Elements(BpmnDi + "BPMNShape").Count());
    }

    [Fact]
    public void A_run_cannot_start_inside_an_embedded_sub_process()
    {
        const string xml = """
            <definitions xmlns="http://www.omg.org/spec/BPMN/20100524/MODEL">
              <process id="p">
                <startEvent id="start"/>
                <task id="ta" name="a"/>
                <subProcess id="sub" name="s">
                  <startEvent id="subStart"/>
                  <task id="tx" name="x"/>
                  <endEvent id="subEnd"/>
                  <sequenceFlow id="f4" sourceRef="subStart" targetRef="tx"/>
                  <sequenceFlow id="f5" sourceRef="tx" targetRef="subEnd"/>
                </subProcess>
                <task id="tb" name="b"/>
                <endEvent id="end"/>
                <sequenceFlow id="f1" sourceRef="start" targetRef="ta"/>
                <sequenceFlow id="f2" sourceRef="ta" targetRef="sub"/>
                <sequenceFlow id="f3" sourceRef="sub" targetRef="tb"/>
                <sequenceFlow id="f6" sourceRef="tb" targetRef="end"/>
              </process>
            </definitions>
            """;
        var (net, initial, final) = new BpmnToPetriNetConverter().Convert(xml)!.Value;
        var labels = PetriNetTokenReplay.BuildLabelToTransitionMap(net);
        var rows = ProcessMapWorkerTests.BuildLog("asb", "x").CaseView.Rows;

        Assert.True(new PetriNetTokenReplay().ReplayTrace(rows[0], net, initial, final, labels).IsFit);
        Assert.False(new PetriNetTokenReplay().ReplayTrace(rows[1], net, initial, final, labels).IsFit);
    }
}
