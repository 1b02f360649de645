using System.IO;
using valdetor.Email.Alert.Dto;
using valdetor.Email.TemplateGenerator;
using valdetor.Email.TemplateModels;
using valdetor.Studio.Types;

namespace valdetor.Tests.Actions;

public class EmailGeneratorTests
{
    [Fact]
    public void AlertsEmailRendersItsModelWithTheOemLogoOfTheWebRoot()
    {
        var webRoot = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(webRoot, "oem"));
        File.WriteAllBytes(Path.Combine(webRoot, "oem", "logo.png"), new byte[] { 1 });
        var before = CyraNexStaticInfo.WwwRoot;
        CyraNexStaticInfo.WwwRoot = webRoot;
        try
        {
            var model = new ValdetorAlerts
            {
                Link = "http://127.0.0.1/alerts",
                Data = new AlertSection { AlertItems = { new AlertItem { Title = "Late deliveries", PriorityScore = 40, CaseCount = 3, AlertUrl = "http://127.0.0.1/a" } } }
            };
            var generator = new EmailTemplateGenerator("http://127.0.0.1/", true, "1.0", "Demo", new Dictionary<string, string>());

            var result = generator.GenerateAlertsEmail(model, "Weekly alerts", "", "", "Three cases are late.");

            Assert.False(result.HasError);
            Assert.Contains("Late deliveries", result.Html);
            Assert.Contains("http://127.0.0.1/oem/logo.png", result.Html);
            Assert.Matches(@"<title>\s*Weekly alerts\s*</title>", result.Html);

            // Without an OEM logo the bundled one is used.
            Directory.Delete(Path.Combine(webRoot, "oem"), true);
            Assert.Contains("valdetorLogoDarkEmail.png", generator.GenerateAlertsEmail(model, "", "", "", "").Html);
        }
        finally
        {
            CyraNexStaticInfo.WwwRoot = before;
            Directory.Delete(webRoot, true);
        }
    }
}
