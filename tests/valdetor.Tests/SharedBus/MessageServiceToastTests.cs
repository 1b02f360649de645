using Microsoft.Extensions.Logging.Abstractions;
using valdetor.Shared.Services;
using valdetor.Super.Components.Toast;

namespace valdetor.Tests.SharedBus;

public class MessageServiceToastTests
{
    [Theory]
    [InlineData(EToastType.Success, "Success")]
    [InlineData(EToastType.Danger, "Error")]
    [InlineData(EToastType.Info, "Information")]
    public void AToastWithoutTitleIsShownWithTheTitleOfItsType(EToastType type, string title)
    {
        var messages = new MessageService(NullLogger<MessageService>.Instance);
        ToastMessage shown = null;
        messages.OnShowToast = x => shown = x;

        messages.ShowToast(new ToastMessage { Content = "Block Copied!", Type = type });

        Assert.Equal(title, shown.Title);
        Assert.Equal("Block Copied!", shown.Content);
    }

    [Fact]
    public void AGivenTitleIsKept()
    {
        var messages = new MessageService(NullLogger<MessageService>.Instance);
        ToastMessage shown = null;
        messages.OnShowToast = x => shown = x;

        messages.ShowToast(new ToastMessage { Title = "Upload Successful", Type = EToastType.Error });

        Assert.Equal("Upload Successful", shown.Title);
    }
}
