/*
 * Flat record of one logged activity: session, timing, user, the entity and its parent, project
 * and tenant names, machine and process data, outcome, error text and versions. Most value-type
 * fields are nullable, so an unrecorded value stays null rather than zero.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class VwActionlog
    {
        public int ActionlogId { get; set; }

        public string SessionId { get; set; }

        public string ActivityName { get; set; }

        public DateTime? DateCreated { get; set; }

        /// <summary>
        /// Nullable double, so fractions of a millisecond can be kept; IsHighResolution is a plain
        /// bool and reads false when unset.
        /// </summary>
        public double? DurationMilliseconds { get; set; }

        public bool IsHighResolution { get; set; }

        public string UserEmail { get; set; }

        public string EntityType { get; set; }

        public Guid? EntityId { get; set; }

        public string EntityName { get; set; }

        public Guid? ParentEntityId { get; set; }

        public string ParentEntityName { get; set; }

        public Guid? ProjectId { get; set; }

        public string ProjectName { get; set; }

        public Guid? TenantId { get; set; }

        public string TenantName { get; set; }

        /// <summary>
        /// A single unstructured string; nothing here enforces a format.
        /// </summary>
        public string CustomValues { get; set; }

        public string ApplicationLayer { get; set; }

        public string Source { get; set; }


        public string MachineName { get; set; }

        public string Outcome { get; set; }

        public string ActivityDetails { get; set; }

        public string ErrorMessage { get; set; }

        public int? ProcessId { get; set; }

        public string ProcessName { get; set; }

        /// <summary>
        /// Nullable long, so a memory size beyond the int range fits and an unrecorded value stays
        /// null.
        /// </summary>
        public long? PrivateMemorySize64 { get; set; }

        public string InstanceId { get; set; }

        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// These counts are nullable, so null (not recorded) stays distinct from a count of zero.
        /// </summary>
        public int? CaseCount { get; set; }

        public int? EventCount { get; set; }

        public string EngineVersion { get; set; }

        public string WebVersion { get; set; }

        public VwActionlog()
        {

        }
    }
}
