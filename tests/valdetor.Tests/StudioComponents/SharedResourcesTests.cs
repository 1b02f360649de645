using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using valdetor.BpmnStudio.Resources;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Tests.StudioComponents;

public class SharedResourcesTests
{
    [Fact]
    public void Localizers_registered_as_the_site_does_return_the_base_texts()
    {
        var previous = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        try
        {
            using var services = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
            var shared = services.GetRequiredService<IStringLocalizer<SharedResources>>();
            var bpmn = services.GetRequiredService<IStringLocalizer<BpmnStudioResources>>();

            var text = shared["Project.AddNewProject"];
            Assert.False(text.ResourceNotFound);
            Assert.Equal("Add new project", text.Value);
            Assert.Equal("Error: disk full", shared["Desktop.ErrorWithMessage", "disk full"].Value);

            var saved = bpmn["Editor.Status.Saved", 3, "10:15:00"];
            Assert.False(saved.ResourceNotFound);
            Assert.Equal("Saved revision 3 at 10:15:00", saved.Value);
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }
}
