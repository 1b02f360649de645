using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Tests.FilterAndCalculator;

namespace valdetor.Tests.Enrichment;

public class ValueMatchingOperatorTests
{
    [Fact]
    public void CountsPerCaseTheEventsOfTheActivityWhoseValueMatches()
    {
        var log = ThreeWayMatchTests.View().CaseTable.Log;
        // A whole number read from saved settings arrives as a long.
        var op = new OperatorCountActivityValueMatching
        {
            ColumnName = "TotalLineValue_Activity", ActivityName = "PostInvoiceLine",
            CompareMethod = CompareMethodEnum.GreaterThan, CompareValue = 100L, NewAttributeName = "Overbilled",
        };

        op.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal(new object[] { 0, 1, 0 }, log.CaseView.Rows.Select(c => c.GetValue("Overbilled")));
    }
}
