/*
 * Event payload holding an element id as a string, null unless set.
 */
namespace valdetor.Shared.Events;

public class ScrollToElementEvent
{
    public string ElementId { get; set; }
}
