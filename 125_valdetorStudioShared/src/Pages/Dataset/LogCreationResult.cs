using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Shared.Pages.Dataset;

/// <summary>
/// An event log an uploader built from a file, with the name, description and project the new
/// dataset gets, and the flags and messages that go with it. FinalLog is the log that is saved:
/// EventLog itself, or EventLog reduced to MaxAllowedCases when CaseCountWasReduced.
/// </summary>
public class LogCreationResult
{
    public bool Success { get; set; }

    public SuperLog EventLog { get; set; }

    public SuperLog FinalLog { get; set; }

    public string OriginalFileName { get; set; }

    public string DatasetName { get; set; }

    public string DatasetDescription { get; set; }

    public Guid ProjectId { get; set; }

    public List<string> ErrorMessageList { get; set; } = new List<string>();

    public List<string> WarningMessageList { get; set; } = new List<string>();

    public bool UseOnlyEventColumns { get; set; }

    public bool IsLocalTime { get; set; }

    public int MaxAllowedCases { get; set; }

    public bool CaseCountWasReduced { get; set; }

    public bool DemoMode { get; set; }
}
