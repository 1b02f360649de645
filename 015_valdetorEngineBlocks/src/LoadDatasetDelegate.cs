using System;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// The Load Data Set Delegate
    /// </summary>
    /// <param name="datasetId">The Dataset ID to load</param>
    /// <returns>The Dataset.</returns>
    public delegate SuperLog LoadDatasetDelegate(Guid datasetId);
}
