using Microsoft.AspNetCore.Components;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a dataset operator's (enrichment's) editor component: each editor validates its
    /// settings and sets its defaults from the case view when it starts.
    /// </summary>
    public abstract class ValdetorDatasetOperatorEditorBase : ComponentBase
    {
        public abstract void ValidateInputSettings();

        protected abstract void SetDefaultValuesOnInitialized(SuperCaseView caseView);
    }
}
