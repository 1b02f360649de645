/*
 * Holds one alert's title, case count, link and priority fields, along with score-band limits and
 * labels, and maps a numeric score to a hex color string by band.
 */
namespace valdetor.Email.Alert.Dto;

public class AlertItem
{
    public string Title { get; set; }

    public int CaseCount { get; set; }

    public const int DisabledLevel = 0;
    public const string LabelDisabled = "Disabled";

    public const int MinScoreLow = 1;
    public const int MaxScoreLow = 30;
    public const string LabelLow = "Low";

    public const int MaxScoreNormal = 70;
    public const string LabelNormal = "Normal";

    public const int MaxScoreHigh = 100;
    public const string LabelHigh = "High";

    public const string LabelCritical = "Critical";

    public string AlertUrl { get; set; }

    public string GetPriorityColor(int score)
    {
        // Arms are tested top to bottom, so each upper bound is inclusive: the bands are 0 or
        // below, 1–30, 31–70, 71–100 and 101–110. For example, 50 fails <= 30 and matches <= 70.
        // Any score above 110 gets the same color as 0.
        return score switch
        {
            <= DisabledLevel => "#DBDFF1",
            <= MaxScoreLow => "#14A4FF",
            <= MaxScoreNormal => "#FFD43B",
            <= MaxScoreHigh => "#FFA72E",
            <= MaxScoreHigh + 10 => "#FF2D2E",
            _ => "#DBDFF1"
        };
    }

    public string Priority { get; set; }

    public int PriorityLevel { get; set; }

    public int PriorityScore { get; set; }
}
