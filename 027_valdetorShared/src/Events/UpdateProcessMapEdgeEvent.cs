/*
 * Event payload with first and last activity names and a process map id.
 */
namespace valdetor.Shared.Events;

public class UpdateProcessMapEdgeEvent
{
    public string FirstActivityName { get; set; }
    public string LastActivityName { get; set; }
    public string ProcessMapId { get; set; }
}
