/*
 * Event payload naming an activity together with a process map id string.
 */
namespace valdetor.Shared.Events;

public class UpdateProcessMapActivityNodeEvent
{
    public string ProcessMapId { get; set; }
    public string ActivityName { get; set; }
}
