/*
 * Event payload whose required TargetSetting must be given in every object initializer.
 */
namespace valdetor.Shared.Events;

public class OpenThemeEditorFlyoutEvent
{
    public required string TargetSetting { get; set; }
}
