using SmtpListener;
using valdetor.Email;
using valdetor.Studio.Helpers;

namespace valdetor.Tests.Actions;

public class SmtpSendTests
{
    private static SMTPServerSettings Settings(LocalSmtpListener listener) => new()
    {
        ServerAddress = listener.Host,
        Port = listener.Port,
        EncryptionType = SMTPEncryptionType.None,
        Username = "alerts@valdetor.test",
        Password = "secret",
        FromAddress = "alerts@valdetor.test",
        FromDisplayName = "Alerts",
    };

    [Fact]
    public async Task AnEmailIsSentToTheLocalSmtpListener()
    {
        using var listener = new LocalSmtpListener();

        var response = await ValdetorEmailHelper.SendEmailUsingSMTPClient(Settings(listener), "Weekly alerts", "<p>3 cases late</p>", new[] { "owner@valdetor.test" });

        Assert.True(response.Success, response.ErrorMessage);
        Assert.True(listener.WaitFor(1, TimeSpan.FromSeconds(5)));
        var mail = Assert.Single(listener.Messages);
        Assert.Equal(new[] { "owner@valdetor.test" }, mail.To);
        Assert.Contains("Subject: Weekly alerts", mail.Data);
        Assert.Contains("3 cases late", mail.Data);
    }

    [Fact]
    public async Task AMissingPasswordIsRefusedBeforeAnyConnection()
    {
        using var listener = new LocalSmtpListener();

        var response = await ValdetorEmailHelper.SendEmailUsingSMTPClient(Settings(listener) with { Password = "" }, "s", "c", new[] { "owner@valdetor.test" });

        Assert.False(response.Success);
        Assert.Equal("Password is required when authentication is enabled.", response.ErrorMessage);
        Assert.Empty(listener.Messages);
    }
}
