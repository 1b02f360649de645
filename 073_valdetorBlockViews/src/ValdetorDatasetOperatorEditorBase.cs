using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a dataset operator's (enrichment's) editor component: each editor validates its
    /// settings and sets its defaults from the case view when it starts. What it shares with its
    /// DatasetOperatorEditorWrapper is in ValdetorDatasetOperatorEditorBase.Wrapper.cs.
    /// </summary>
    public abstract partial class ValdetorDatasetOperatorEditorBase : ComponentBase
    {
        public List<string> ValidationErrorMessages { get; set; } = new List<string>();

        public abstract void ValidateInputSettings();

        protected abstract void SetDefaultValuesOnInitialized(SuperCaseView caseView);

        protected virtual void SetDefaultValuesOnAfterRender(SuperCaseView caseView) => SetDefaultValuesOnInitialized(caseView);
    }
}
