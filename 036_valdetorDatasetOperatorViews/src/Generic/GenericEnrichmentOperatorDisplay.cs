using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Enrichment.Operators.Performance;
using valdetor.Engine.Model.Super;

namespace valdetor.DatasetOperatorViews.Generic
{
    /// <summary>
    /// Adds nothing to the base view. All display behaviour comes from
    /// ValdetorDatasetOperatorViewBase.
    /// </summary>
    public class GenericEnrichmentOperatorDisplay : ValdetorDatasetOperatorViewBase
    {
    }
}
