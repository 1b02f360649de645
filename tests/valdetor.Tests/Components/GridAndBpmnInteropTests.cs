using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Blazor.Gridstack.Grid;
using valdetor.Studio.Bpmn;
using valdetor.Studio.Bpmn.Components;

namespace valdetor.Tests.Components;

public class GridAndBpmnInteropTests : BunitContext
{
    public GridAndBpmnInteropTests()
    {
        Services.AddLogging();
        // An instance the container did not create is not disposed by it (the interop is only
        // IAsyncDisposable).
        Services.AddSingleton(new ValdetorBpmnEditorV2Interop(JSInterop.JSRuntime));
    }

    [Fact]
    public void Gridstack_grid_inits_the_grid_with_its_container_options_and_callback()
    {
        var module = JSInterop.SetupModule("http://localhost/_content/valdetor/Blazor.Gridstack/js/Grid/GridStackGrid.js?v=9.1");
        module.SetupVoid("initGrid", _ => true);
        var options = new GridOptions { Column = 6 };
        var item = new GridItem { Options = new GridItemOptions { Id = Guid.NewGuid(), W = 3, H = 2 } };

        var cut = Render<GridStackGrid>(p => p
            .Add(x => x.ProductVersion, "9.1")
            .Add(x => x.Options, options)
            .Add(x => x.GridItems, new List<GridItem> { item }));

        var call = module.VerifyInvoke("initGrid");
        Assert.Equal(cut.Instance.GridContainer.Id, ((ElementReference)call.Arguments[0]!).Id);
        Assert.Same(options, call.Arguments[1]);
        Assert.Same(cut.Instance, ((DotNetObjectReference<GridStackGrid>)call.Arguments[2]!).Value);
        Assert.Equal("3", cut.Find($"#grid-item-{item.Options.Id}").GetAttribute("gs-w"));
    }

    [Fact]
    public void Bpmn_editor_creates_a_new_diagram_in_its_container_with_its_options()
    {
        var module = JSInterop.SetupModule("./_content/valdetor/Studio.Bpmn/js/valdetorBpmnEditorV2.js?version=20260428a");
        module.SetupVoid("createNewDiagram", _ => true);

        var cut = Render<ValdetorBpmnEditorV2>(p => p.Add(x => x.Palette, false).Add(x => x.MaxAutoFitZoom, 1.5));

        var call = module.VerifyInvoke("createNewDiagram");
        Assert.Equal("#" + cut.Instance.ContainerId, call.Arguments[0]);
        Assert.Single(cut.FindAll($"#{cut.Instance.ContainerId}"));
        var options = call.Arguments[1]!;
        Assert.Equal(false, options.GetType().GetProperty("palette")!.GetValue(options));
        Assert.Equal(1.5, options.GetType().GetProperty("maxAutoFitZoom")!.GetValue(options));
    }

    [Fact]
    public void Bpmn_editor_loads_its_initial_xml_instead_of_a_new_diagram()
    {
        var module = JSInterop.SetupModule("./_content/valdetor/Studio.Bpmn/js/valdetorBpmnEditorV2.js?version=20260428a");
        module.SetupVoid("loadDiagram", _ => true);
        const string xml = "<bpmn:definitions id=\"d\"/>";

        var cut = Render<ValdetorBpmnEditorV2>(p => p.Add(x => x.InitialXml, xml));

        var call = module.VerifyInvoke("loadDiagram");
        Assert.Equal(xml, call.Arguments[0]);
        Assert.Equal("#" + cut.Instance.ContainerId, call.Arguments[1]);
        Assert.Empty(module.Invocations["createNewDiagram"]);
    }

    [Fact]
    public void Bpmn_editor_shows_the_error_panel_when_the_script_fails()
    {
        var module = JSInterop.SetupModule("./_content/valdetor/Studio.Bpmn/js/valdetorBpmnEditorV2.js?version=20260428a");
        module.SetupVoid("createNewDiagram", _ => true).SetException(new JSException("no BpmnJS"));

        var cut = Render<ValdetorBpmnEditorV2>();

        cut.WaitForAssertion(() => Assert.Contains("error occurred while creating", cut.Markup, StringComparison.OrdinalIgnoreCase));
    }
}
