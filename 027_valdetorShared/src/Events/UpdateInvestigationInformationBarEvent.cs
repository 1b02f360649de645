/*
 * Event payload carrying one ValdetorInvestigation instance to its subscribers.
 */
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Shared.Events;

public class UpdateInvestigationInformationBarEvent
{
    public ValdetorInvestigation Investigation { get; set; }
}
