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

        /// <summary>
        /// The parameters shown under an enrichment block's header: the top-level settings its
        /// operator saves (text, numbers, flags and lists of them; nested objects and empty values
        /// are left out). Null when the block has no operator.
        /// </summary>
        public virtual Dictionary<string, object?>? GetParameters(valdetor.Engine.EnrichmentAPI.EnrichmentBlock? block)
        {
            var settings = block?.Operator?.SaveSettingsToString();
            if (string.IsNullOrEmpty(settings))
                return null;
            var parameters = new Dictionary<string, object?>();
            foreach (var property in Newtonsoft.Json.Linq.JObject.Parse(settings).Properties())
            {
                object? value = property.Value switch
                {
                    Newtonsoft.Json.Linq.JValue { Value: not null and not "" } scalar => scalar.Value,
                    Newtonsoft.Json.Linq.JArray { Count: > 0 } list when list.All(i => i is Newtonsoft.Json.Linq.JValue) => list.Select(i => ((Newtonsoft.Json.Linq.JValue)i).Value).ToList(),
                    _ => null
                };
                if (value != null)
                    parameters[property.Name] = value;
            }
            return parameters;
        }
    }
}
