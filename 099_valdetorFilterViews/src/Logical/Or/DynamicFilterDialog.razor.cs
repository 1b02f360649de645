/*
 * Shows a clickable title above a SuperFilter editor whose generic type argument is OperatorType,
 * passing through the case view, the filter and whether it is new. The editor fragment is built
 * only after the first render, and a short delay followed by StateHasChanged then renders it, so
 * the first pass shows just the title. Clicking the title sets ShowFilterDialog, which the
 * fragment passes to the editor. Cancel or save clears it, and a save also forwards the filter to
 * OnSaved.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Logical.Or
{
    public class DynamicFilterDialog : ComponentBase
    {
        [Parameter]
        public Type OperatorType { get; set; }
        
        [Parameter]
        public SuperCaseView CaseView { get; set; }
        
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }
        
        [Parameter]
        public IFilter Filter { get; set; }

        [Parameter]
        public bool IsNew { get; set; }
        
        [Parameter]
        public EventCallback<IFilter> OnSaved { get; set; }
        
        [Parameter]
        public string Title { get; set; }

        private RenderFragment ChildContent { get; set; }

        private bool ShowFilterDialog { get; set; } = false;

        /// <summary>
        /// Exceptions while building the fragment or re-rendering are reported through OnException.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    BuildChildContent();

                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    await OnException.InvokeAsync(e);
                }
            }
        }

        private void BuildChildContent()
        {
            // The lambda reads the component's properties each time it renders, so later changes
            // to Filter, IsNew or ShowFilterDialog reach the editor without rebuilding the
            // fragment.
            ChildContent = builder =>
            {
                // OperatorType must be set to a type SuperFilter<> accepts; MakeGenericType throws
                // otherwise, and this runs at render time.
                builder.OpenComponent(0, typeof(SuperFilter<>).MakeGenericType(OperatorType));
                builder.AddAttribute(1, "CaseView", CaseView);
                builder.AddAttribute(2, "Filter", Filter);
                builder.AddAttribute(3, "IsNew", IsNew);
                builder.AddAttribute(4, "OnCancel", EventCallback.Factory.Create(this, HandleOnCancel));
                builder.AddAttribute(5, "BaseFilterChanged", EventCallback.Factory.Create<IFilter>(this, HandleOnSaved));
                builder.AddAttribute(6, "ShowFilterDialog", ShowFilterDialog);

                builder.CloseComponent();
            };
        }

        /// <summary>
        /// The callback is bound to this component, so Blazor re-renders it after the call and the
        /// cleared flag reaches the editor.
        /// </summary>
        private void HandleOnSaved(IFilter args)
        {
            ShowFilterDialog = false;
            OnSaved.InvokeAsync(args);
        }
        
        private async void HandleOnCancel()
        {
            ShowFilterDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async void HandleOnTitleClick()
        {
            ShowFilterDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-3");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-underline tw-cursor-pointer");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnTitleClick));
            builder.AddContent(5, Title);
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-mt-2");
            builder.AddContent(8, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
