using System;

namespace valdetor.DatabaseRepository.Models
{
    /// <summary>
    /// Represents a row in the Investigations list page.
    /// </summary>
    public record InvestigationListItem
    {
        /// <summary>The investigation's primary key.</summary>
        public Guid InvestigationId { get; init; }

        /// <summary>The display name of the investigation.</summary>
        public string InvestigationName { get; init; } = string.Empty;

        /// <summary>The ID of the dataset this investigation is attached to, or <c>null</c> if none.</summary>
        public Guid? DatasetId { get; init; }

        /// <summary>The display name of the attached dataset, or <c>null</c> if none.</summary>
        public string? DatasetName { get; init; }

        /// <summary>Number of notebooks in this investigation.</summary>
        public int NotebookCount { get; init; }

        /// <summary>Timestamp of when the investigation was created.</summary>
        public DateTime DateCreated { get; init; }

        /// <summary>Display name of the user who created the investigation, or <c>null</c> if unavailable.</summary>
        public string? CreatedByUserDisplayName { get; init; }

        /// <summary>Timestamp of the last modification, or <c>null</c> if never modified.</summary>
        public DateTime? DateModified { get; init; }

        /// <summary>Display name of the user who last modified the investigation, or <c>null</c> if unavailable.</summary>
        public string? ModifiedByUserDisplayName { get; init; }

        /// <summary>
        /// Display order of this investigation within its folder (or at root level).
        /// </summary>
        public decimal InvestigationOrder { get; set; }

        /// <summary>
        /// The ID of the folder that contains this investigation, or <c>null</c> if the investigation
        /// is at the root level of the dataset.
        /// </summary>
        public Guid? InvestigationFolderId { get; init; }

        /// <summary>
        /// <c>true</c> if this investigation is the base-knowledge investigation for its dataset.
        /// </summary>
        public bool IsBaseKnowledge { get; init; }
    }
}
