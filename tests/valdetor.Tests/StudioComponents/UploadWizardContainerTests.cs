using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;

namespace valdetor.Tests.StudioComponents;

public class UploadWizardContainerTests : BunitContext
{
    public UploadWizardContainerTests()
    {
        Services.AddLogging();
        Services.AddLocalization();
    }

    [Fact]
    public void Xes_upload_skips_detect_and_map_and_shows_the_process_sub_step()
    {
        var state = UploadStepperState.CreateForXes();
        state.AdvanceToStepByName(UploadStepName.Process);
        state.SetProcessSubStep(2);

        var cut = Render<UploadWizardContainer>(p => p.Add(x => x.State, state));

        // Upload is done, Detect and Map are skipped and Process is running: 1 of 5 applicable steps.
        var circles = cut.FindAll("div.tw-rounded-full.tw-w-8").Select(c => c.TextContent.Trim()).ToList();
        Assert.Equal(new[] { "", "-", "-", "4", "5", "6", "7" }, circles);
        Assert.Equal(20, state.ProgressPercentage);
        Assert.Contains("Saving dataset...", cut.Markup);
    }

    [Fact]
    public void Csv_upload_that_fails_detection_stays_on_the_failed_step()
    {
        var state = UploadStepperState.CreateForCsv();
        state.AdvanceToStepByName(UploadStepName.Detect, "Analyzing");
        state.MarkError("The file is empty");
        // A sub-step outside 1..3 is ignored.
        state.SetProcessSubStep(4);

        var cut = Render<UploadWizardContainer>(p => p.Add(x => x.State, state));

        Assert.Equal(UploadStepName.Detect, state.CurrentStep.StepName);
        Assert.Equal("The file is empty", state.CurrentStep.ErrorMessage);
        Assert.Equal(0, state.ProcessSubStep);
        Assert.Single(cut.FindAll("div.tw-bg-red-500.tw-w-8"));
        Assert.Equal(14, state.ProgressPercentage);
    }
}
