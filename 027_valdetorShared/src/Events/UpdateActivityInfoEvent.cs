/*
 * Event payload describing one activity by its name, display name, color and derived flag.
 */
namespace valdetor.Shared.Events;
public class UpdateActivityInfoEvent
{
    public string ActivityName { get; set; }
    public string DisplayName { get; set; }
    public string Color { get; set; }
    public bool IsDerived { get; set; }
}
