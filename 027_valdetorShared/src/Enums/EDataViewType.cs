/*
 * Views data per case, per event, or both combined.
 */
namespace valdetor.Shared.Enums
{
    public enum EDataViewType
    {
        Case,
        Event,
        CaseEvent
    }
}
