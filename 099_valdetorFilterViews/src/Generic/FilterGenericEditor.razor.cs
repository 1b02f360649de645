/*
 * Supplies a filter editor that draws no inputs of its own. On initialization it either creates a
 * new filter from the wrapper's operator type or reuses the filter of the block being edited, then
 * at once reports itself valid. After the first render it asks the wrapper to switch to advanced
 * settings and re-renders. GetFilter hands the held filter to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.FilterViews.Generic
{
    public class FilterGenericEditor : ValdetorFilterEditorBase
    {
        private IFilter Filter { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // Exceptions here, such as the one thrown when an edited block is not a
                // FilterBlock, go to RaiseException instead of escaping the lifecycle method.
                SetDefaultValues(EditorWrapper.CaseView);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    EditorWrapper.SwitchToAdvancedSettings();
                    // The one-millisecond delay yields to the renderer before the re-render is
                    // requested.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    RaiseException(e);
                }
            }
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Returns null for any block, where the logical editors return an empty dictionary
            // when they have nothing to report.
            return null;
        }

        public override void ValidateInputSettings()
        {
            NotifyParent(true);
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            switch (EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    {
                        // OperatorType needs a public parameterless constructor; if the created
                        // type does not implement IFilter, the as cast leaves Filter null.
                        Filter = Activator.CreateInstance(EditorWrapper.OperatorType) as IFilter;
                        break;
                    }
                case ESettingsViewState.Edit:
                    {
                        var filterBlock = EditorWrapper.ExistingBlock as FilterBlock;
                        Filter = filterBlock.Filter;
                        break;
                    }
            }
            // Runs for both states; any other state leaves Filter unset. The call always notifies
            // the parent that the settings are valid.
            ValidateInputSettings();
        }

        /// <summary>
        /// Allow the filter type to automatically generate their titles
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            await Task.CompletedTask;
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        /// <summary>
        /// Adds nothing to the render tree, so this component produces no markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
