/*
 * Holds the email delivery settings for a calculator view and converts them to and from JSON. The
 * constructor defaults are no email, 5 rows, 5 columns and a CSV attached. Both Parse overloads
 * swallow failures: empty or unparseable JSON yields the defaults, and a null or unserializable
 * object yields an empty string.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Scheduler;
using System.Text.Json;

namespace valdetor.CalculatorViews.Components.Email;

public class EmailSettings
{
    public EmailFrequencyEnum EmailFrequency { get; set; }

    public int EmailRowCount { get; set; }

    public int EmailColumnCount { get; set; }

    public bool DontSendCsvWithEmail { get; set; }


    public EmailSettings()
    {
        EmailFrequency = EmailFrequencyEnum.noemail;
        EmailRowCount = 5;
        EmailColumnCount = 5;
        DontSendCsvWithEmail = false;
    }

    public static EmailSettings Parse(string json)
    {
        if (string.IsNullOrEmpty(json) == false)
        {
            try
            {
                return JsonSerializer.Deserialize<EmailSettings>(json);
            }
            catch
            {
            }
        }

        return new EmailSettings();
    }

    public static string Parse(EmailSettings settings)
    {
        if (settings != null)
        {
            try
            {
                return JsonSerializer.Serialize(settings);
            }
            catch
            {
            }
        }

        return string.Empty;
    }
}
