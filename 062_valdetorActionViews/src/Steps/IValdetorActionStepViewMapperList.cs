/*
 * Contract exposing the list of action step view mappers.
 */
namespace valdetor.ActionViews.Steps
{
    public interface IValdetorActionStepViewMapperList
    {
        List<ValdetorActionStepViewMapper> Data { get; }
    }
}
