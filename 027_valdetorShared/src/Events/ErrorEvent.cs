namespace valdetor.Shared.Events;

/// <summary>
/// An error or warning of an entity (a block) to show on its panel.
/// </summary>
public class ErrorEvent
{
    public Guid EntityId { get; set; }

    public string ErrorMessage { get; set; }

    public Exception Exception { get; set; }

    public bool IsWarning { get; set; }
}
