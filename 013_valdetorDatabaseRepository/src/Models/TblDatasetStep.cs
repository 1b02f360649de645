using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One processing step of a dataset; a step left incomplete with a human-recognized error is
/// replayed as that error until its row is removed.
/// </summary>
public class TblDatasetStep
{
    public Guid DatasetStepId { get; set; }

    public int IsCompleted { get; set; }

    public string HumanRecognizedError { get; set; }
}
