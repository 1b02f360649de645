/*
 * Names the event ordering choices, with explicit numbers that skip 1 and 3.
 */
namespace valdetor.Engine.Model
{
    public enum OrderEventAlgorithmEnum
    {
        NoSorting = 0,
        InsertDateEventsBefore = 2,
        InsertDateEventsBeforeOld = 4,
        ActivityThenOriginalSourceTime = 5
    }
}
