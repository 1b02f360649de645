/*
 * Contract exposing the list of action trigger view mappers.
 */
namespace valdetor.ActionViews.Triggers
{
    public interface IValdetorActionTriggerViewMapperList
    {
        List<ValdetorActionTriggerViewMapper> Data { get; }
    }
}
