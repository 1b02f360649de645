using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Shared.Services;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The base of a block's editor component: what each editor supplies (its settings as
    /// parameters, validation, defaults for a case view, a generated title, telling its parent).
    /// </summary>
    public abstract partial class ValdetorEditorBase : ComponentBase
    {
        [Inject] protected MessageService MessageService { get; set; }

        public List<string> ValidationErrorMessages { get; set; } = new List<string>();

        public abstract Dictionary<string, object>? GetParameters(BaseBlock? block);

        protected abstract void NotifyParent(bool success);

        protected abstract void SetDefaultValues(SuperCaseView? caseView);

        public abstract void ValidateInputSettings();

        public abstract Task AutoGenerateTitle();

        /// <summary>
        /// The display name of the block's log column of that name; any other name as it is.
        /// </summary>
        protected string GetAttributeDisplayName(string attributeName, BaseBlock block) => block?.OutputCaseView?.Log?.GetColumn(attributeName)?.DisplayName ?? attributeName;
    }
}
