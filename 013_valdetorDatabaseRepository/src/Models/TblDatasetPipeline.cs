/*
 * Names a pipeline within a tenant that ties together a selector, an enrichment and a target
 * dataset by id, along with creation audit fields.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblDatasetPipeline
{
    public Guid DatasetPipelineId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public Guid TenantId { get; set; }

    public Guid SelectorId { get; set; }

    public Guid EnrichmentId { get; set; }

    public Guid TargetDatasetId { get; set; }

    public DateTime CreatedDate { get; set; }

    public Guid? CreatedBy { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }
}
