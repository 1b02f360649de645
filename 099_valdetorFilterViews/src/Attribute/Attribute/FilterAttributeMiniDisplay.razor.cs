/*
 * Backs a compact Blazor view for an attribute filter block. It copies the block's FilterAttribute
 * into local selection state, lets the view edit either the single compare value or the compare
 * array, and writes those edits back into the block. SetData copies Filter.CompareValue or
 * Filter.CompareArray into SelectedValue or SelectedValues. It runs after every render and
 * whenever the block raises ExecutedEvent. Edit handlers change Filter, then ApplyFilter
 * serializes the whole filter back into the block and publishes an UpdateBlockEvent on SessionBus.
 * The handler attached in OnInitialized is removed in Dispose.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Attribute.Attribute
{
    /// <summary>
    /// ExistingBlock, SessionBus and RaiseException are not declared in this class, so they come
    /// from ValdetorViewBase or its ancestors. IDisposable lets the framework call Dispose to
    /// detach the ExecutedEvent handler.
    /// </summary>
    public class FilterAttributeMiniDisplay
        : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// SetData assigns this with an 'as' cast, so it is null when ExistingBlock is not a
        /// FilterBlock.
        /// </summary>
        private FilterBlock CurrentFilterBlock { get; set; }
        private FilterAttribute Filter { get; set; }

        private string Attribute { get; set; }

        /// <summary>
        /// Selected value when equals method option is used.
        /// </summary>
        private string SelectedValue { get; set; }

        /// <summary>
        /// Selected value when Equals Array option is used.
        /// </summary>
        private string[] SelectedValues { get; set; }

        protected override void OnInitialized()
        {

            try
            {
                // With this subscription, every execution of the block re-reads the filter into
                // the selection fields.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            // Skips unsubscribing when ExistingBlock is null.
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // The condition holds for both values of firstRender, so SetData runs after every
                // render.
                if (firstRender || !firstRender)
                {
                    SetData();
                    // Yields for one millisecond, then requests a re-render on the component's
                    // dispatcher so the values copied by SetData are shown.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetData()
        {
            CurrentFilterBlock = ExistingBlock as FilterBlock;
            // Filter is null when the block's filter is not a FilterAttribute, and the rest of
            // SetData is then skipped.
            Filter = CurrentFilterBlock.Filter as FilterAttribute;

            if (Filter != null)
            {
                if (Filter.CompareMethod == Engine.FilterAndCalculator.Filter.CompareMethodEnum.Equal)
                {
                    // Interpolation gives the string form of CompareValue; a null CompareValue
                    // gives an empty string.
                    SelectedValue = $"{Filter.CompareValue}";
                }
                else if (Filter.CompareMethod == Engine.FilterAndCalculator.Filter.CompareMethodEnum.IsOneOf)
                {
                    if (Filter.CompareArray != null)
                    {
                        // Builds a fresh array of the same length, so a CompareArray of {3, 7}
                        // becomes {"3", "7"}. When CompareArray is null, SelectedValues keeps its
                        // earlier content.
                        this.SelectedValues = new string[Filter.CompareArray.Length];
                        for (int i = 0; i < Filter.CompareArray.Length; i++)
                        {
                            SelectedValues[i] = $"{Filter.CompareArray[i]}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For String, returns the input unchanged. For Int32 and TimeSpan, parses it as a long, so
        /// "42" gives 42L. A failed parse or any other type gives null. The cast to string throws
        /// if x is not a string under the numeric types.
        /// </summary>
        private object ConvertStringToValue(object x, TypeEnum dataType)
        {
            if (dataType == TypeEnum.String)
            {
                return x;
            }

            if (dataType == TypeEnum.Int32 || dataType == TypeEnum.TimeSpan)
            {
                long int64;
                if (long.TryParse((string)x, out int64))
                {
                    return int64;
                }
            }

            return null;
        }

        private bool IsValidDataType()
        {
            var column = ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(Filter.ColumnName);
            // True only for the three column types that ConvertStringToValue handles.
            return column.DataType == TypeEnum.String
                || column.DataType == TypeEnum.Int32
                || column.DataType == TypeEnum.TimeSpan;
        }

        /// <summary>
        /// We assume that Filter is set.
        /// </summary>
        private void ApplyFilter()
        {
            // Serializes the edited Filter to JSON and hands it to the block's loader, so the
            // block's operator settings hold the edits before the event is published.
            CurrentFilterBlock.LoadOperatorSettingsFromString(JsonSerializer.Serialize(Filter));

            SessionBus.Publish(new UpdateBlockEvent()
            {
                UpdatedBlock = CurrentFilterBlock
            });
        }

        private void HandleOnDisplayException(Exception ex)
        {
            // Sends display errors through RaiseException, as the other handlers do.
            RaiseException(ex);
        }

        private void HandleOnCompareValueChanged(string args)
        {
            try
            {
                // Updates the shown selection first, then writes the raw string into the filter
                // and applies it on every call, with no change check.
                SelectedValue = args;
                var column = ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(Filter.ColumnName);
                var value = ConvertStringToValue(args, column.DataType);
                Filter.CompareValue = args;
                ApplyFilter();
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnCompareArrayChanged(string[] args)
        {
            try
            {
                SelectedValues = args;
                var column = ExistingBlock.ParentBlock.OutputCaseView.Log.GetColumn(Filter.ColumnName);
                var values = args.Select(x => ConvertStringToValue(x, column.DataType)).ToArray();
                // Applies and publishes only when the new list differs from Filter.CompareArray,
                // so an unchanged selection raises no update event.
                if (HasChange(values))
                {
                    Filter.CompareArray = args;

                    ApplyFilter();
                }
            }
            catch (System.Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Check if the new args does not match the existing Filter.CompareArray
        /// </summary>
        /// <param name="args">New values.</param>
        /// <returns>Return True if a value does not match, else return false.</returns>
        private bool HasChange(object[] args)
        {
            // Each of these counts as a change: a null or empty old list with a non-empty new one,
            // a non-empty old list with an empty new one, or differing lengths. For example, old
            // {"a"} and new {} returns true here.
            if (((Filter.CompareArray == null || Filter.CompareArray.Length == 0) && args.Length > 0)
                || (Filter.CompareArray != null && Filter.CompareArray.Length > 0 && args.Length == 0)
                || (Filter.CompareArray != null && Filter.CompareArray.Length != args.Length))
            {
                return true;
            }

            // Reached only when the lengths match or both lists are empty. With a null
            // CompareArray and empty args, the loop does not run and the result is false. Elements
            // are compared position by position, so the same values in another order count as a
            // change.
            for (int i = 0; i < args.Length; i++)
            {
                if (Filter.CompareArray[i] != args[i])
                {
                    return true;
                }
            }

            return false;
        }

        private string SelectedTextValue
        {
            // Returns null when Filter is null. The cast throws if CompareValue holds a
            // non-string.
            get
            { return (string)Filter?.CompareValue; }
            set
            {
                // Writes are ignored until Filter is set.
                if (Filter != null)
                    Filter.CompareValue = value;
            }
        }

        /// <summary>
        /// Get a list of values observed for the column assocated to this filter.
        /// </summary>
        /// <returns></returns>
        private List<string> GetValidItems()
        {
            List<string> list = new List<string>();

            // Passes the parent block's OutputCaseView, the filter's column and that view's row
            // count. Null entries are dropped, and each entry is cast to string, so a non-string
            // entry throws.
            object[] valueArray = Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute.GetExistingValues(
                ExistingBlock.ParentBlock.OutputCaseView,
                Filter.ColumnName,
                ExistingBlock.ParentBlock.OutputCaseView.Rows.Count);

            if (valueArray != null)
            {
                foreach (object x in valueArray)
                {
                    string value = (string)x;
                    if (value != null)
                        list.Add(value);
                }
            }

            return list;
        }

        /// <summary>
        /// Check if the filter contains a valid compare method.
        /// We check to make sure that the data type matches the the compare method.
        /// </summary>
        /// <returns>Return true or false.</returns>
        private bool IsValidCompareMethod()
        {
            // Each guard returns false instead of throwing, so a missing filter, column name,
            // parent log or column makes the method invalid.
            if (Filter == null)
                return false;
            if (Filter.ColumnName == null)
                return false;

            SuperLog log = ExistingBlock?.ParentBlock?.OutputCaseView?.Log;
            if (log == null)
            {
                return false;
            }

            // Only Equal on a String column counts as valid; IsOneOf and every other method return
            // false.
            if (Filter.CompareMethod == Engine.FilterAndCalculator.Filter.CompareMethodEnum.Equal)
            {
                var column = log.GetColumn(Filter.ColumnName);
                if (column == null)
                {
                    return false;
                }

                //There seems to be a bug where we can create a filter for a column type that was converted.
                //But we should only be dealing with valid combinations that can be created from the user interface.
                return column.DataType == TypeEnum.String;
            }
            else
            {
                return false;
            }
        }

        private void OnSelectedItemChanged(string e)
        {
            var notebook = ExistingBlock.Notebook;
            if (notebook == null)
            {
                throw new Exception("Notebook is not set");
            }

            // Re-runs the notebook starting at this block. A block without a notebook raises an
            // exception at the line above instead.
            notebook.ExecuteFromBlock(ExistingBlock);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                // Emits no markup; it only reads Filter when a block is present.
                _ = Filter;
            }
        }
    }
}
