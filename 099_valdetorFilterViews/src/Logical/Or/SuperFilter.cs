using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components.Dialog;

namespace valdetor.FilterViews.Logical.Or
{
    /// <summary>
    /// Edits one filter of type T in a dialog, with the editor the view factory maps to T: a new
    /// filter opens the editor in Add mode, an existing one in Edit mode on a block holding it.
    /// The saved filter goes to BaseFilterChanged; closing the dialog or the editor's cancel to
    /// OnCancel.
    /// </summary>
    public class SuperFilter<T> : ComponentBase where T : IFilter
    {
        [Parameter] public SuperCaseView CaseView { get; set; }

        [Parameter] public IFilter Filter { get; set; }

        [Parameter] public bool IsNew { get; set; }

        [Parameter] public EventCallback OnCancel { get; set; }

        [Parameter] public EventCallback<IFilter> BaseFilterChanged { get; set; }

        [Parameter] public bool ShowFilterDialog { get; set; }

        [Inject] public ValdetorViewFactory ViewFactory { get; set; }

        private void HandleSaved(BaseBlock block)
        {
            BaseFilterChanged.InvokeAsync((block as FilterBlock)?.Filter);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ShowFilterDialog)
            {
                return;
            }

            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, nameof(SuperDialog.IsDialogShown), true);
            builder.AddComponentParameter(2, nameof(SuperDialog.OnCloseDialog), OnCancel);
            builder.AddComponentParameter(3, nameof(SuperDialog.Body), (RenderFragment)(body =>
            {
                body.OpenComponent<EditorWrapper>(4);
                body.AddComponentParameter(5, nameof(EditorWrapper.EditorType), ViewFactory.GetEditorViewType(typeof(T).Name));
                body.AddComponentParameter(6, nameof(EditorWrapper.OperatorType), typeof(T));
                body.AddComponentParameter(7, nameof(EditorWrapper.CaseView), CaseView);
                body.AddComponentParameter(8, nameof(EditorWrapper.SettingsViewState), IsNew ? ESettingsViewState.Add : ESettingsViewState.Edit);
                body.AddComponentParameter(9, nameof(EditorWrapper.ExistingBlock), IsNew ? null : new FilterBlock(typeof(T).Name, Filter));
                body.AddComponentParameter(10, nameof(EditorWrapper.OnAdd), EventCallback.Factory.Create<BaseBlock>(this, HandleSaved));
                body.AddComponentParameter(11, nameof(EditorWrapper.OnUpdate), EventCallback.Factory.Create<BaseBlock>(this, HandleSaved));
                body.AddComponentParameter(12, nameof(EditorWrapper.OnCancel), OnCancel);
                body.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
