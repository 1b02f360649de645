/*
 * Carries one action queue entry for display, built from a single tuple of execution id, status,
 * optional start and end times and a notes flag; after construction only Notes can be set.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public record ActionQueueItemDTO
    {
        public ActionQueueItemDTO((Guid ActionExecutionId, string Status, DateTime? DateStarted, DateTime? DateEnded, bool HasNotes) args)
        {
            ActionExecutionId = args.ActionExecutionId;
            Status = args.Status;
            DateStarted = args.DateStarted;
            DateEnded = args.DateEnded;
            HasNotes = args.HasNotes;
        }

        public Guid ActionExecutionId { get; private set; }

        public string Status { get; private set; }

        public DateTime? DateStarted { get; private set; }

        public DateTime? DateEnded { get; private set; }

        public bool HasNotes { get; private set; }

        /// <summary>
        /// The constructor never fills Notes; HasNotes only says that notes exist, so Notes stays
        /// null until a caller sets it.
        /// </summary>
        public string Notes { get; set; }
    }
}
