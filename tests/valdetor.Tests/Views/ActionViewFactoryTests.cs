using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ActionViews.Steps;
using valdetor.ActionViews.Steps.Error;
using valdetor.ActionViews.Triggers;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Actions.Steps;
using valdetor.Shared.Services;

namespace valdetor.Tests.Views;

/// <summary>
/// Step and trigger editors as the actions dialogs find them: through the view factories over the
/// registered mapper lists, hosted in their editor wrappers.
/// </summary>
public sealed class ActionViewFactoryTests : BunitContext
{
    private readonly List<string> shownErrors = new();

    public ActionViewFactoryTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x) });
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public async Task A_schedule_trigger_editor_refuses_an_interval_outside_the_hour()
    {
        var factory = new ValdetorActionTriggerViewFactory(new IValdetorActionTriggerViewMapperList[] { new ValdetorActionTriggerViewMapperList() });
        var saved = new List<ActionTriggerDto>();
        var wrapper = Render<ActionTriggersEditorWrapper>(p => p
            .Add(x => x.CurrentMapper, factory.GetMapper(nameof(ActionTriggerType.MinuteScheduler)))
            .Add(x => x.OnSave, t => saved.Add(t)));

        wrapper.Find("input").Change("75");
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        Assert.Empty(saved);
        Assert.Equal(new[] { "Start Minute can have value in the range from 1 to 60." }, shownErrors);
    }

    [Fact]
    public void The_step_factory_maps_stored_type_names_to_their_editors_and_unknown_ones_to_the_error_editor()
    {
        var factory = new ValdetorActionStepViewFactory(new IValdetorActionStepViewMapperList[] { new ValdetorActionStepViewMapperList() });

        Assert.Equal(typeof(valdetor.ActionViews.Steps.Script.ValdetorScriptEditor), factory.GetMapper(new ActionStepPythonScript().GetActionStepTypeName()).EditorType);
        var unknown = factory.GetMapper("ActionStepThatIsGone");
        Assert.Equal((typeof(ErrorEditor), true), (unknown.EditorType, unknown.Hidden));
        Assert.All(factory.ViewMapperList, m => Assert.Equal(m.ActionStepType.Name, m.ActionStepTypeName));
    }
}
