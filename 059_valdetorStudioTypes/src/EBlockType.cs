namespace valdetor.Studio.Types
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// To be used to determine how the output of this block is formated and displayed
    /// </summary>
    public enum EBlockType
    {
        /// <summary>
        /// Warning this number can no longer change.  We have stored these in table for users and changing this
        /// number will break all existing blocks.
        /// </summary>

        [Display(Name = "Unknown")] 
        UnknownBlockType = 0,

        /// <summary>
        /// Implicit numbering: Filter is 1 and so on up to Alert at 7. Inserting a member anywhere
        /// before Alert shifts stored values.
        /// </summary>
        [Display(Name = "Filter")]
        FilterBlockType,

        [Display(Name = "Calculator")] 
        CalculatorBlockType,

        [Display(Name = "Dashboard")]
        DashboardBlockType,

        [Display(Name = "Opportunity")]
        OpportunityBlockType,

        [Display(Name = "Insight")]
        InsightBlockType,

        [Display(Name = "Buffer")]
        BufferBlockType,

        [Display(Name = "Alert")] 
        AlertBlockType,

        /// <summary>
        /// The enrichment group is pinned at 100, running to Performance at 104, so adding members
        /// after Alert cannot collide until 99.
        /// </summary>
        [Display(Name = "Clean Up")]
        EnrichmentCleanUpBlockType = 100,

        [Display(Name = "Attributes")]
        EnrichmentAttributesBlockType,

        [Display(Name = "Activities")]
        EnrichmentActivitiesBlockType,

        [Display(Name = "Conformance")]
        EnrichmentConformanceBlockType,

        [Display(Name = "Performance")]
        EnrichmentPerformanceBlockType,

        /// <summary>
        /// The kinds of enrichment operator a view mapper is registered for, pinned from 110 so they
        /// stay clear of the stored enrichment group.
        /// </summary>
        ActivityEnrichment = 110,
        CaseEnrichment,
        EdgeEnrichment,
        EventEnrichment,
        OtherEnrichment,
        Action,
        Enrichment,
        Measure,
        TableOperator,
        Visualizer,
        ResourceEnrichment,
        OrganizationEnrichment,

        /// <summary>
        /// The names the enrichment notebook pages give the stored enrichment group (tab names,
        /// type picker, block header icons).
        /// </summary>
        CleanUp = EnrichmentCleanUpBlockType,
        Attributes = EnrichmentAttributesBlockType,
        Activities = EnrichmentActivitiesBlockType,
        Conformance = EnrichmentConformanceBlockType,
        Performance = EnrichmentPerformanceBlockType,
        DataCleanUp = EnrichmentCleanUpBlockType,
        Attribute = EnrichmentAttributesBlockType,
        Analytics = EnrichmentActivitiesBlockType,
        Validation = EnrichmentConformanceBlockType,
        Processing = EnrichmentCleanUpBlockType,
        DataEnrichment = EnrichmentAttributesBlockType,
        Statistics = EnrichmentActivitiesBlockType,

        /// <summary>
        /// Further block kinds the enrichment pages name, pinned from 130.
        /// </summary>
        AI = 130,
        Aggregator,
        Decorator,
        Comment,
        External,
        Other,
        TaskManagement,
        DurationPrediction,
    }
}
