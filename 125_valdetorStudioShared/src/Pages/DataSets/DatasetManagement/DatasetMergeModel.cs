using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    /// <summary>
    /// Model for a dataset in the merge list.
    /// </summary>
    public class DatasetMergeModel
    {
        /// <summary>
        /// Gets or sets the dataset to merge.
        /// </summary>
        public TblDataset Dataset { get; set; }

        /// <summary>
        /// Gets or sets the prefix to use for table and column names.
        /// </summary>
        public string PreFix { get; set; }

        /// <summary>
        /// Gets or sets the SuperLog for tracking merge operation.
        /// </summary>
        public SuperLog Log { get; set; }
    }
}
