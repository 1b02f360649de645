/*
 * Links a model record to an enrichment block, with an integer type, a version string and a
 * creator.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEnrichmentModel
{
    public Guid EnrichmentModelId { get; set; }

    public Guid EnrichmentBlockId { get; set; }

    public DateTime DateCreated { get; set; }

    public int MlType { get; set; }

    public string Version { get; set; }

    public Guid? CreatedBy { get; set; }
}
