namespace valdetor.Studio.Shared.Components;

/// <summary>
/// Data transfer model for error blocks.
/// </summary>
public class ErrorBlockView
{
    /// <summary>
    /// Properties without an initializer stay null until the code that fills this model assigns
    /// them.
    /// </summary>
    public string InvestigationName { get; set; }

    /// <summary>
    /// Notebook (analysis) name.
    /// </summary>
    public string NotebookName { get; set; }

    public string Title { get; set; }
    public string BlockType { get; set; }
    public string OperatorName { get; set; }

    /// <summary>
    /// Block identifier string.
    /// </summary>
    public string BlockId { get; set; }

    public string ErrorMessage { get; set; }
    public string BlockLink { get; set; }
    public string ErrorType { get; set; }
    public string ProcessName { get; set; }
    /// <summary>
    /// DateTime defaults to DateTime.MinValue when the model is never filled.
    /// </summary>
    public DateTime DateCreated { get; set; }
}
