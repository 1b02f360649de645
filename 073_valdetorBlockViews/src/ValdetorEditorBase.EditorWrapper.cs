using System;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews.CommonViews;

namespace valdetor.BlockViews
{
    /// <summary>
    /// The editor's side of its EditorWrapper, which passes itself in as "EditorWrapper".
    /// </summary>
    public abstract partial class ValdetorEditorBase
    {
        [Parameter] public EditorWrapper EditorWrapper { get; set; }

        /// <summary>
        /// Shows the error in place of the editor.
        /// </summary>
        protected void RaiseException(Exception exception) => EditorWrapper?.ShowErrorComponent(exception?.Message, exception);

        /// <summary>
        /// As RaiseException, naming the method that failed in the message.
        /// </summary>
        protected void RaiseException(Exception exception, string file, string method) => EditorWrapper?.ShowErrorComponent($"{method}: {exception?.Message}", exception);
    }
}
