using System.Data;
using valdetor.Engine.Algorithm.Causality;

namespace valdetor.Tests.EngineCore;

public class CausalityTests
{
    [Fact]
    public void TreeLinksTheOutcomeToTheColumnThatExplainsIt()
    {
        var table = new DataTable();
        table.Columns.Add("Outcome", typeof(string));
        table.Columns.Add("Noise", typeof(string));
        table.Columns.Add("Channel", typeof(string));
        string[] outcomes = { "late", "late", "ontime", "ontime", "late", "ontime", "late", "ontime" };
        string[] noise = { "a", "b", "a", "b", "a", "b", "b", "a" };
        for (int i = 0; i < outcomes.Length; i++)
        {
            table.Rows.Add(outcomes[i], noise[i], outcomes[i] == "late" ? "mail" : "web");
        }

        var edges = new BayesianNetworkAnalysis().CalculateCausality(table);

        Assert.Equal(2, edges.Length);
        Assert.Contains(edges, e => e.Parent == "Outcome" && e.Child == "Channel");
        Assert.DoesNotContain(edges, e => e.Child == "Outcome");
    }

    [Fact]
    public void OutcomeMustBeText()
    {
        var table = new DataTable();
        table.Columns.Add("Outcome", typeof(int));
        table.Columns.Add("Channel", typeof(string));

        Assert.Throws<ArgumentException>(() => new BayesianNetworkAnalysis().CalculateCausality(table));
    }
}
