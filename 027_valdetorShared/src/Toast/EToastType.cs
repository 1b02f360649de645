namespace valdetor.Super.Components.Toast;

public enum EToastType
{
    Information,
    Success,
    Warning,
    Error,

    // Other spellings the callers use for the same kinds.
    Info = Information,
    success = Success,
    Danger = Error
}
