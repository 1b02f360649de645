using Bunit;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Copy;
using valdetor.Super.Components.Toast;

namespace valdetor.Tests.SharedBus;

public class ClipboardServiceTests
{
    private static (BunitContext browser, ClipboardService clipboard, MessageService messages, List<ToastMessage> toasts) Session()
    {
        var browser = new BunitContext();
        var messages = new MessageService(NullLogger<MessageService>.Instance);
        var toasts = new List<ToastMessage>();
        messages.OnShowToast = toasts.Add;
        return (browser, new ClipboardService(browser.JSInterop.JSRuntime), messages, toasts);
    }

    [Fact]
    public async Task ACopiedDashboardIsPastedFromTheBrowserClipboard()
    {
        var (browser, clipboard, messages, toasts) = Session();
        using var _ = browser;
        var copied = new CopyEntitySettings { Type = CopyEntity.Dashboard, Id = Guid.NewGuid() };
        browser.JSInterop.SetupVoid("navigator.clipboard.writeText", copied.SaveAsString()).SetVoidResult();
        browser.JSInterop.Setup<string>("navigator.clipboard.readText").SetResult(copied.SaveAsString());

        await clipboard.WriteTextAsync(copied.SaveAsString());
        var pasted = await new EntityCopyService().GetCopyEntityFromClipboard(clipboard, CopyEntity.Dashboard, messages);

        Assert.Equal(copied.Id, pasted.Id);
        Assert.Empty(toasts);
    }

    [Fact]
    public async Task ANotebookOnTheClipboardIsRefusedWhereADashboardIsPastedWithAnErrorToast()
    {
        var (browser, clipboard, messages, toasts) = Session();
        using var _ = browser;
        browser.JSInterop.Setup<string>("navigator.clipboard.readText")
            .SetResult(new CopyEntitySettings { Type = CopyEntity.Notebook, Id = Guid.NewGuid() }.SaveAsString());

        var pasted = await new EntityCopyService().GetCopyEntityFromClipboard(clipboard, CopyEntity.Dashboard, messages);

        Assert.Null(pasted);
        var toast = Assert.Single(toasts);
        Assert.Equal((EToastType.Error, "Error", "Pasted JSON text is not for Dashboard"), (toast.Type, toast.Title, toast.Content));
    }
}
