using valdetor.Email.Alert.Dto;
using valdetor.Email.TemplateGenerator;
using valdetor.Email.TemplateGenerator.Templates.Alerts;
using valdetor.Email.TemplateGenerator.Templates.Shared;
using valdetor.Email.TemplateModels;

namespace valdetor.Tests.Actions;

public class EmailTemplateTests
{
    private static EmailTemplateDetails Details() => new()
    {
        Title = "Weekly alerts",
        Subject = "Alerts",
        BaseUrl = "http://127.0.0.1/",
        ApplicationColors = new Dictionary<string, string>()
    };

    private static ValdetorAlerts Alerts(params (string title, int score)[] items) => new()
    {
        Link = "http://127.0.0.1/alerts",
        Data = new AlertSection { AlertItems = items.Select(i => new AlertItem { Title = i.title, PriorityScore = i.score, CaseCount = 12, AlertUrl = "http://127.0.0.1/a" }).ToList() }
    };

    [Fact]
    public void AlertsTemplateRendersItsModelToHtml()
    {
        var details = Details();

        var result = new TemplateGenerator<EmailAlerts>()
            .AddService(details)
            .Set(x => x.Model, Alerts(("Late deliveries", 57)))
            .UseLayout<EmailDefaultLayout>()
            .Generate();

        Assert.Empty(result.Errors);
        Assert.StartsWith("<!doctype html>", result.Html.TrimStart(), StringComparison.OrdinalIgnoreCase);
        Assert.Contains("Late deliveries", result.Html);
        Assert.Contains("http://127.0.0.1/alerts", result.Html);
        Assert.Matches(@"<title>\s*Weekly alerts\s*</title>", result.Html);
        Assert.DoesNotContain("<mj-wrapper", result.Html);
        Assert.Contains("width: 7%", result.Html);
        Assert.Equal("2023.321", details.TemplateVersion);
    }

    [Fact]
    public void PriorityBarIsClampedAtFullWidth()
    {
        var html = new TemplateGenerator<EmailAlerts>()
            .AddService(Details())
            .Set(x => x.Model, Alerts(("Rework", 150)))
            .Generate().Html;

        Assert.Contains("width: 14%", html);
        Assert.Contains("width: 0%", html);
    }

    [Fact]
    public void ParametersAreCheckedWhenSet()
    {
        var generator = new TemplateGenerator<EmailAlerts>().Set(x => x.Model, Alerts());

        Assert.Throws<ArgumentException>(() => generator.Set(x => x.Model, Alerts()));
        Assert.Throws<ArgumentException>(() => new TemplateGenerator<EmailAlerts>().Set(x => x.TemplateDetails, Details()));
    }
}
