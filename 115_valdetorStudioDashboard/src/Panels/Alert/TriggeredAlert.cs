/*
 * Counts the triggered alert blocks that fall into one alert level and pairs that count with the
 * level's label and colour. AlertsTriggered places each block by its ImportanceScore: Low is 1–30,
 * Normal 31–70, High 71–100, and Critical above 100. A block counts only if it has Output and
 * AlertTriggered is true.
 */
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Studio.ApplicationThemeManager;
using System;
using System.Collections.Generic;
using System.Linq;
namespace valdetor.Studio.Dashboard.Panels.Alert;

internal class TriggeredAlert
{
    public string Level { get; init; }

    public string HexColor { get; init; }

    public int Count { get; init; }

    /// <summary>
    /// A null block list, or a level outside the four handled cases, gives Count 0 with the enum
    /// name as the label. For example, triggered blocks scored 30, 31, 100 and 101 give one block
    /// each to Low, Normal, High and Critical. A score of 0 or below falls into no level.
    /// </summary>
    public static TriggeredAlert AlertsTriggered(AlertLevel level, IEnumerable<AlertBlock>? blocks)
    {
        if (blocks != null)
        {
            return level switch
            {
                AlertLevel.Low => new TriggeredAlert
                {
                    Level = "Low",
                    HexColor = GetAlertHexColor(level),
                    Count = blocks.Where(b => b.Output != null).
                            Count(b => b.ImportanceScore > 0 && b.ImportanceScore < 31 && b.Output?.AlertTriggered == true)
                },
                AlertLevel.Normal => new TriggeredAlert
                {
                    Level = "Normal",
                    HexColor = GetAlertHexColor(level),
                    Count = blocks.Where(b => b.Output != null).
                            Count(b => b.ImportanceScore > 30 && b.ImportanceScore < 71 && b.Output?.AlertTriggered == true)
                },
                AlertLevel.High => new TriggeredAlert
                {
                    Level = "High",
                    HexColor = GetAlertHexColor(level),
                    Count = blocks.Where(b => b.Output != null).
                            Count(b => b.ImportanceScore > 70 && b.ImportanceScore < 101 && b.Output?.AlertTriggered == true)
                },
                AlertLevel.Critical => new TriggeredAlert
                {
                    Level = "Critical",
                    HexColor = GetAlertHexColor(level),
                    Count = blocks.Where(b => b.Output != null).
                            Count(b => b.ImportanceScore > 100 && b.Output?.AlertTriggered == true)
                },
                _ => new TriggeredAlert
                {
                    Level = level.ToString(),
                    HexColor = GetAlertHexColor(level),
                    Count = 0
                }
            };
        }

        return new TriggeredAlert()
        {
            Level = level.ToString(),
            HexColor = GetAlertHexColor(level),
            Count = 0
        };
    }

    /// <summary>
    /// Critical takes its colour from the application theme's "danger" entry. Unknown levels get an
    /// empty string, which leaves the style's colour value empty.
    /// </summary>
    private static string GetAlertHexColor(AlertLevel level)
    {
        return level switch
        {
            AlertLevel.Low => "#14A4FF",
            AlertLevel.Normal => "#FFD43B",
            AlertLevel.High => "#FFA72E",
            AlertLevel.Critical => ApplicationTheme.GetHexColorFromName("danger"),
            _ => string.Empty
        };
    }
}
