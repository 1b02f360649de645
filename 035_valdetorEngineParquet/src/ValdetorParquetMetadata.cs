/*
 * Holds constant strings and numbers for Parquet event-log files: canonical event column names,
 * legacy SuperLog names for the same six fields, key-value metadata keys that all begin with
 * "valdetor.", and schema and envelope version numbers. Because these are const, their values are
 * copied into calling assemblies at compile time, so changing one requires rebuilding every
 * assembly that reads it.
 */
namespace valdetor.Engine.Parquet
{
    /// <summary>
    /// Canonical column / metadata names for valdetor Parquet event-log files.
    /// </summary>
    public static class ValdetorParquetMetadata
    {
        // Canonical event columns.
        public const string CaseIdColumn = "case_id";
        /// <summary>
        /// Canonical names use lower snake_case. The SuperLog block below lists the same six fields
        /// in the same order, using PascalCase.
        /// </summary>
        public const string ActivityColumn = "activity";
        public const string TimestampColumn = "timestamp";
        public const string ExpectedOrderColumn = "expected_order";
        public const string ResourceColumn = "resource";
        public const string StartTimestampColumn = "start_timestamp";

        // Legacy SuperLog names.
        public const string SuperLogCaseIdName = "CaseId";
        /// <summary>
        /// These pair one for one with the canonical constants above, matched by position and by
        /// the field in their name.
        /// </summary>
        public const string SuperLogActivityName = "ActivityName";
        public const string SuperLogTimestampName = "ActivityTime";
        public const string SuperLogExpectedOrderName = "ExpectedOrder";
        public const string SuperLogResourceName = "Resource";
        public const string SuperLogStartTimestampName = "ActivityStartTime";

        // Parquet key-value metadata keys.
        public const string MetaSchemaVersion = "valdetor.schema_version";
        public const string MetaSortKeys = "valdetor.sort_keys";
        public const string MetaEventsPreSorted = "valdetor.events_pre_sorted";
        /// <summary>
        /// The six *_column keys here mirror the six canonical event columns one for one, in the
        /// same order.
        /// </summary>
        public const string MetaCaseIdColumn = "valdetor.case_id_column";
        public const string MetaActivityColumn = "valdetor.activity_column";
        public const string MetaTimestampColumn = "valdetor.timestamp_column";
        public const string MetaExpectedOrderColumn = "valdetor.expected_order_column";
        public const string MetaResourceColumn = "valdetor.resource_column";
        public const string MetaStartTimestampColumn = "valdetor.start_timestamp_column";
        public const string MetaCreatedBy = "valdetor.created_by";

        // Legacy SuperLog metadata payloads.
        public const string MetaCaseColumns = "valdetor.case_columns";
        /// <summary>
        /// These keys, like all the others, are distinct strings under the shared "valdetor."
        /// prefix, so none collides with another.
        /// </summary>
        public const string MetaLogInfo = "valdetor.log_info";
        public const string MetaActivityInfoList = "valdetor.activity_info_list";
        public const string MetaProcessInfo = "valdetor.process_info";
        public const string MetaActivityCosts = "valdetor.activity_costs";
        public const string MetaPerformance = "valdetor.performance";
        public const string MetaGuidColumns = "valdetor.guid_columns";
        public const string MetaEnrichment = "valdetor.enrichment";
        public const string MetaColumnTypes = "valdetor.column_types";
        public const string MetaCaseConformanceMap = "valdetor.case_conformance_map";
        public const string MetaEdges = "valdetor.edges";
        public const string MetaConformanceIssues = "valdetor.conformance_issues";
        public const string MetaWorkingCalendar = "valdetor.working_calendar";
        public const string MetaFreezeTime = "valdetor.freeze_time";
        public const string MetaRowCounts = "valdetor.row_counts";
        public const string MetaPayloadSha256 = "valdetor.payload_sha256";

        // Schema versioning.
        public const int CurrentSchemaVersion = 1;

        /// <summary>
        /// This is kept separate from CurrentSchemaVersion, so the two can change independently
        /// even though both are 1 now.
        /// </summary>
        public const int EnrichmentSchemaVersion = 1;

        /// <summary>
        /// This is declared uint, unlike the int schema versions, so comparing it with an int
        /// promotes both sides to long.
        /// </summary>
        public const uint CurrentEnvelopeVersion = 1;
    }
}
