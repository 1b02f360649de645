using System;

namespace valdetor.Engine.Blocks
{
    public class DataSetRequest
    {
        /// <summary>
        /// Only the dataset id is set here. IsLoading starts as false.
        /// </summary>
        public DataSetRequest (Guid datasetId)
        {
            DatasetId = datasetId;
        }

        /// <summary>
        /// The id of the data set that is being requested by the BaseDashboardPanel for data to display.
        /// </summary>
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Set to true when the DashboardPanel logic is currently loading the dataset to return.  THis is passed to the DashboardPanelContainer
        /// to return the results of the search.
        /// </summary>
        public bool IsLoading { get; set; }
    }
}
