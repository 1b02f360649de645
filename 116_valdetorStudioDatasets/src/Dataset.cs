using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Datasets
{
    /// <summary>
    /// Describes one dataset, where it came from and the import settings used to build it.
    /// </summary>
    public class Dataset
    {
        /// <summary>
        /// Gets or sets the dataset unique GUID using in the database and the analysis
        /// </summary>
        /// <value>The dataset identifier.</value>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Gets or sets the Pipeline Id, if this dataset is created with a Pipeline.
        /// </summary>
        /// <value>The Pipeline Id.</value>
        public Guid? PipelineId { get; set; }

        /// <summary>
        /// Gets or sets the Enrichment Id, if this dataset is created with an enrichment.
        /// </summary>
        /// <value>The enrichment Id.</value>
        public Guid? EnrichmentId { get; set; }

        /// <summary>
        /// Gets or sets the dataset name.
        /// </summary>
        /// <value>The dataset name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the datasets description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the process name that this dataset is linked to.
        /// </summary>
        /// <value>The name of the process.</value>
        public string ProcessName { get; set; }

        /// <summary>
        /// Gets or sets the datasets that are used to create this dataset.
        /// </summary>
        /// <value>The related dataset.</value>
        public ICollection<Dataset> RelatedDataset { get; set; }

        /// <summary>
        /// Gets or sets if there are any contained parameter values on how to create the dataset.
        /// </summary>
        /// <value>The parameters.</value>
        public DatasetParameters Parameters { get; set; }

        /// <summary>
        /// Initializes a new instance of this Dataset class.
        /// </summary>
        public Dataset()
        {
        }

        /// <summary>
        /// Initializes a new instance of the dataset class as a copy.
        /// </summary>
        /// <param name="copy">Copy.</param>
        public Dataset(Dataset copy)
        {
            DatasetId = copy.DatasetId;
            Name = copy.Name;
            Description = copy.Description;
            ProcessName = copy.ProcessName;
            PipelineId = copy.PipelineId;
            EnrichmentId = copy.EnrichmentId;
            // The list is new but holds the same Dataset references, so changes to a related
            // dataset are seen through both copies; a null source list becomes an empty list.
            RelatedDataset = copy.RelatedDataset?.ToList() ?? new List<Dataset>();

            // A copy always has Parameters: a null source gives default parameters, so the copy's
            // column checks do not take the null-Parameters path that the source would.
            if (copy.Parameters != null)
            {
                Parameters = new DatasetParameters(copy.Parameters);
            }
            else
            {
                Parameters = new DatasetParameters();
            }
        }

        /// <summary>
        /// Determines whether this instance is an enriched dataset.
        /// </summary>
        /// <returns><c>true</c> if this instance is an enriched dataset; otherwise, <c>false</c>.</returns>
        public Boolean IsEnrichedDataset()
        {
            // Both ids must be set and non-empty; an EnrichmentId without a PipelineId does not
            // count as enriched.
            if (PipelineId != null && PipelineId != Guid.Empty)
            {
                if (EnrichmentId != null && EnrichmentId != Guid.Empty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when other is null or when this dataset has no Parameters; otherwise the
        /// result is that of DatasetParameters.AllColumnParametersSame, which also returns false if
        /// other has no Parameters.
        /// </summary>
        public Boolean AllColumnParametersSame(Dataset other)
        {
            if (other == null)
                return false;

            if (Parameters == null)
                return false;

            return Parameters.AllColumnParametersSame(other.Parameters);
        }

        /// <summary>
        /// Same null rules as AllColumnParametersSame, so two datasets with no Parameters are never
        /// reported as sharing a column.
        /// </summary>
        public Boolean AnyColumnParametersSame(Dataset other)
        {
            if (other == null)
                return false;

            if (Parameters == null)
                return false;

            return Parameters.AnyColumnParametersSame(other.Parameters);
        }
    }
}
