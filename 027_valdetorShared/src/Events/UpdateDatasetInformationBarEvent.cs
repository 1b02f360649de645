using valdetor.DatabaseRepository.Models;

namespace valdetor.Shared.Events;

/// <summary>
/// Event send to update the datasetInformationBar when switching to a new Datset
/// </summary>
public class UpdateDatasetInformationBarEvent
{
    /// <summary>
    /// HideEnrichmentButton is false by default, so the button shows unless the publisher hides it.
    /// </summary>
    public TblDataset Dataset { get; set; }

    public bool HideEnrichmentButton { get; set; }
}
