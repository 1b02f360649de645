using DataDesign = valdetor.SemanticKernel.DataDesigner.Workflows;
using PiInfo = valdetor.SemanticKernel.PiInfo.Workflows;

namespace valdetor.Tests.Llm;

public class WorkflowDefinitionTests
{
    [Fact]
    public void Agent_workflows_load_from_their_embedded_definitions()
    {
        var workflows = new[]
        {
            DataDesign.ActivitiesCreatorWorkflow.Create(), DataDesign.AIEventLogBuilderWorkflow.Create(),
            DataDesign.CaseAttributeCreatorWorkflow.Create(), DataDesign.DatabaseQualityCheckerWorkflow.Create(),
            DataDesign.QueryReviewWorkflow.Create()
        };

        Assert.Equal(workflows.Select(w => w.Id).Order(), DataDesign.WorkflowLoader.ListEmbeddedWorkflows().Order());
        Assert.All(workflows, w => Assert.NotEmpty(w.Gates));
        var review = workflows[4];
        Assert.Equal(DataDesign.GateType.UserLead, review.CurrentGate!.Type);
        Assert.Equal(new[] { "query" }, review.CurrentGate.RequiredFields);
        Assert.Contains("## Current Gate: Read the query", DataDesign.QueryReviewWorkflow.GetSystemPrompt(review, "ctx", "SELECT 1", "activity"));
        Assert.Equal("business-case-builder", PiInfo.BusinessCaseBuilderWorkflow.Create().Id);
    }
}
