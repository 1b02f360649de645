/*
 * Shows a summary for an attribute filter block: it reads the block's filter and the parent
 * block's output log, and renders the block description above a CommonFilterDisplay for the same
 * block. OnInitialized subscribes to the block's executed event so that SetData recomputes the
 * selection state after each run, and Dispose removes that subscription. On first render SetData
 * runs, then the component yields and renders again. SetData fills the selection fields, but
 * BuildRenderTree reads only the block, its description, Filter and InvestigationId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;

namespace valdetor.FilterViews.Attribute.Attribute
{
    /// <summary>
    /// Razor component class for displaying Filter block information
    /// </summary>
    public class FilterAttributeDisplay : ValdetorViewBase, IDisposable
    {
        private void SetData()
        {
            // Filter is reassigned before any early return, so Filter becomes null when the block
            // is not a filter block or holds a different filter type.
            CurrentFilterBlock = ExistingBlock as FilterBlock;
            Filter = CurrentFilterBlock?.Filter as FilterAttribute;

            if (Filter != null)
            {
                // Each early return below leaves SelectedValue, SelectedValues and the
                // blank-option fields at their previous values rather than clearing them.
                var outputLog = ExistingBlock?.ParentBlock?.OutputCaseView?.Log;
                if (outputLog == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(Filter.ColumnName))
                {
                    return;
                }

                var column = ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(Filter.ColumnName);

                if (column == null)
                {
                    return;
                }

                // For Equal, a null compare value is shown as "(Blank)" and anything else goes
                // through String.Format, so 5 becomes "5"; the blank option is always offered
                // here.
                if (Filter.CompareMethod == CompareMethodEnum.Equal)
                {
                    if (Filter.CompareValue == null)
                    {
                        SelectedValue = "(Blank)";
                    }
                    else
                    {
                        SelectedValue = String.Format("{0}", Filter.CompareValue);
                    }
                    AddBlankOption = true;
                }
                else if (Filter.CompareMethod == CompareMethodEnum.IsOneOf)
                {
                    // Elements are mapped one to one, so {null, "a"} becomes {"(Blank)", "a"};
                    // when CompareArray is null, SelectedValues keeps its old array.
                    if (Filter.CompareArray != null)
                    {
                        SelectedValues = new string[Filter.CompareArray.Length];
                        for (int i = 0; i < Filter.CompareArray.Length; i++)
                        {
                            if (Filter.CompareArray[i] == null)
                            {
                                SelectedValues[i] = "(Blank)";
                            }
                            else
                            {
                                SelectedValues[i] = string.Format("{0}", Filter.CompareArray[i]);
                            }
                        }
                    }
                    // For IsOneOf, the blank option is offered only when the column holds strings.
                    AddBlankOption = column.DataType == Engine.Model.TypeEnum.String;
                }

                // For any other compare method AddBlankOption keeps its earlier value, so the
                // label follows that value.
                BlankLabel = AddBlankOption ? "(Blank)" : "";
            }
        }

        private FilterBlock CurrentFilterBlock { get; set; }

        private FilterAttribute Filter { get; set; }

        private string Attribute { get; set; }

        private string SelectedValue { get; set; }

        private string SelectedTextValue 
        {
            // Reads and writes go straight through to the filter, and the setter does nothing
            // while Filter is null.
            get => Filter?.CompareValue;
            set{
                if(Filter != null)
                {
                    Filter.CompareValue = value;
                }
            }      
        }

        private string[] SelectedValues { get; set; }

        private bool AddBlankOption { get; set; }
        private string BlankLabel { get; set; }

        /// <summary>
        /// Gets the valid items for the dropdown.
        /// </summary>
        /// <returns>The valid items for the dropdown.</returns>
        private List<string> GetValidItems()
        {
            // Returns an empty list when there is no output view or column name; otherwise it
            // passes the output view's row count to GetExistingValues.
            var validItems = new List<string>();

            var outputCaseView = ExistingBlock?.ParentBlock?.OutputCaseView;
            if (outputCaseView == null || Filter?.ColumnName == null)
            {
                return validItems;
            }

            var results = FilterAttribute.GetExistingValues(ExistingBlock.ParentBlock.OutputCaseView, Filter.ColumnName, ExistingBlock.ParentBlock.OutputCaseView.Rows.Count);

            if (results != null)
            {
                // Each entry is cast to string through dynamic, and null entries are dropped, so
                // blanks never appear in the list.
                foreach (dynamic entry in results)
                {
                    var value = (string)entry;
                    if (value != null)
                    {
                        validItems.Add(value);
                    }
                }
            }

            return validItems;
        }

        /// <summary>
        /// True only for the Equal method on a column that exists in the output log with String
        /// type; any missing piece gives false.
        /// </summary>
        private bool IsValidCompareMethod()
        {
            if (Filter == null)
            {
                return false;
            }

            if (Filter.ColumnName == null)
            {
                return false;
            }

            var outputLog = ExistingBlock?.ParentBlock?.OutputCaseView?.Log;
            if (outputLog == null)
            {
                return false;
            }

            if (Filter.CompareMethod == CompareMethodEnum.Equal)
            {
                var column = outputLog.GetColumn(Filter.ColumnName);

                if (column == null)
                {
                    return false;
                }
                return column.DataType == Engine.Model.TypeEnum.String;
            } 

            // all other Compare methods, for now, result in a false return
            return false;
        }

        /// <summary>
        /// Handler for when the block data changes. We need to update the block view.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // Errors are routed through RaiseException instead of escaping the lifecycle
                    // method.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }
            }
            catch (Exception ex)
            {
                this.RaiseException(ex);
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            // Unsubscribing stops the block's event from calling SetData on this component after
            // it is disposed.
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Called after the component has rendered.
        /// </summary>
        /// <param name="firstRender">True if this is the first render of the component.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render loads data here; later refreshes come through OnBlockExecuted.
            if (firstRender)
            {
                try
                {
                    // We need to wait an artificial amount of time for the notebook to complete its refresh. We don't have
                    // the ability to refresh until after its done, so we need to wait for it to complete. This is a hack but it works.
                    SetData();
                    await Task.Delay(1);
                    // After the await resumes, InvokeAsync runs StateHasChanged on the renderer's
                    // dispatcher so the new render sees what SetData set.
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    this.RaiseException(ex);
                }
            }
        }

        private void HandleOnDisplayException(Exception ex)
        {
            this.RaiseException(ex);
        }

        /// <summary>
        /// The selected value is not used; any change re-executes the notebook starting from this
        /// block, and the method throws if the block or notebook is missing.
        /// </summary>
        private void OnSelectedItemChanged(string e)
        {
            if (ExistingBlock == null)
            {
                throw new Exception("ExistingBlock is not set");
            }

            var notebook = ExistingBlock.Notebook;

            if (notebook == null)
            {
                throw new Exception("Notebook is not set");
            }
            notebook.ExecuteFromBlock(ExistingBlock);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Filter is first set by SetData in OnAfterRenderAsync, so the initial render is empty
            // and content appears after the re-render there.
            if (ExistingBlock != null && Filter != null)
            {
                // Sequence numbers are fixed constants so the renderer can match frames between
                // renders; the outer div holds the description and a flex column with the
                // "Summary:" label and the filter display.
                builder.OpenElement(0, "div");
                builder.OpenComponent<BlockDescription>(1);
                builder.AddComponentParameter(2, "Description", ExistingBlock.Description);
                builder.CloseComponent();
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-space-y-3");
                builder.AddMarkupContent(5, "<span class=\"tw-font-semibold tw-text-xs tw-text-secondary\">Summary:</span>");
                builder.OpenComponent<CommonFilterDisplay>(6);
                builder.AddComponentParameter(7, "Block", (BaseBlock)ExistingBlock);
                // Exceptions raised by the child display come back through
                // HandleOnDisplayException to RaiseException.
                builder.AddComponentParameter(8, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnDisplayException));
                builder.AddComponentParameter(9, "InvestigationId", InvestigationId);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }
}
