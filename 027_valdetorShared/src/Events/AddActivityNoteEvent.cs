using valdetor.Engine.Model.Super;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens the note dialog for a case; the layout adds the project and the user before it shows it.
/// </summary>
public class AddActivityNoteEvent
{
    public string CaseId { get; set; }

    public SuperCaseRow CaseRow { get; set; }

    public SuperCaseView CaseView { get; set; }

    public Guid DatasetId { get; set; }

    /// <summary>
    /// Case attributes shown with the note, by field name.
    /// </summary>
    public Dictionary<string, object> Attributes { get; set; } = new();

    public Guid ProjectId { get; set; }

    public string UserDisplayName { get; set; }
}
