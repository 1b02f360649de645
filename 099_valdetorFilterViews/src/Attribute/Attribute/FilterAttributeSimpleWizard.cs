/*
 * Runs a two-step Blazor dialog that builds or edits an attribute filter: step 1 picks one
 * string-typed column of the case view, and step 2 picks one or more of that column's existing
 * values, which are stored as the filter's compare array. Filter, CurrentStep and ValidValues are
 * the shared state that the handlers change and the hand-built render tree reads. Choosing a
 * column advances the wizard through MoveNext, which loads the values for step 2. In edit mode the
 * existing filter is copied and the dialog opens straight on step 2. Submit raises OnSubmit with
 * the new filter, while Update writes the copy back into ExistingFilter and raises OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Selector;

namespace valdetor.FilterViews.Attribute.Attribute
{
    public class FilterAttributeSimpleWizard : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; } = null!;

        /// <summary>
        /// A null value means create mode; otherwise the block whose Filter is copied on init and
        /// replaced in Update.
        /// </summary>
        [Parameter]
        [AllowNull]
        public FilterBlock ExistingFilter { get; set; }

        [Parameter]
        public EventCallback<FilterAttribute> OnSubmit { get; set; }

        [Parameter]
        public EventCallback<FilterBlock> OnUpdate { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Working filter the selectors edit. It stays null when ExistingFilter holds something
        /// other than a FilterAttribute, and the handlers then report an error.
        /// </summary>
        public FilterAttribute Filter { get; set; }

        /// <summary>
        /// Set only when an existing attribute filter was copied; it swaps Back and Submit for a
        /// single Update button on step 2.
        /// </summary>
        public bool EditMode { get; private set; }

        /// <summary>
        /// Values offered in step 2, rebuilt by MoveNext each time the step becomes 2.
        /// </summary>
        public List<string> ValidActivities { get; private set; }

        public SuperColumn[] ValidColumns { get; private set; } = [];

        /// <summary>
        /// Preselection for the step 1 list; null until a column has been chosen.
        /// </summary>
        public List<SuperColumn> SelectedColumns { get; private set; }

        /// <summary>
        /// Only 1 and 2 render anything in the header, body and footer switches.
        /// </summary>
        public int CurrentStep { get; set; } = 1;

        /// <summary>
        /// True once the value selector has returned at least one item; it enables Submit and
        /// Update and is checked again inside them.
        /// </summary>
        public bool ValidValues { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (ExistingFilter != null)
                {
                    // If the block's filter is another kind, nothing is copied, EditMode stays
                    // false and Filter remains null.
                    if (ExistingFilter.Filter is FilterAttribute existing)
                    {
                        // Property-by-property copy, so edits land on a separate object and
                        // ExistingFilter.Filter is only replaced in Update.
                        Filter = new FilterAttribute
                        {
                            ActivityNameIfEventAttribute = existing.ActivityNameIfEventAttribute,
                            CompareArray = existing.CompareArray,
                            CompareArrayType = existing.CompareArrayType,
                            ColumnName = existing.ColumnName,
                            CompareMethod = existing.CompareMethod,
                            CompareValue = existing.CompareValue,
                            CompareValueType = existing.CompareValueType,
                            LowerValue = existing.LowerValue,
                            LowerValueType = existing.LowerValueType,
                            RemoveFilter = existing.RemoveFilter,
                            TimeSpanUnits = existing.TimeSpanUnits,
                            UpperValue = existing.UpperValue,
                            UpperValueType = existing.UpperValueType,
                        };
                        EditMode = true;
                        // Raises CurrentStep from 1 to 2 and loads the copied column's values.
                        // ValidValues is still false here, so Update stays disabled until the
                        // value selector submits again.
                        await MoveNext();
                    }
                }
                else
                {
                    // New filters start as an equality comparison over string values.
                    Filter = new FilterAttribute
                    {
                        CompareMethod = CompareMethodEnum.Equal,
                        CompareArrayType = DynamicJsonTypeEnum.String
                    };
                }

                if (CaseView != null)
                {
                    var columns = FilterAttribute.GetValidColumns(CaseView);

                    // Only String columns are offered, so step 1 never lists numeric or date
                    // columns.
                    ValidColumns = columns.Where(x => x.DataType == Engine.Model.TypeEnum.String).ToArray();
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Display selector for the column list: a SuperColumn shows its DisplayName, and any other
        /// item shows null.
        /// </summary>
        private string GetColumnName(object value)
        {
            if (value is SuperColumn column)
            {
                return column?.DisplayName;
            }

            return null;
        }

        /// <summary>
        /// Display selector for the value list: strings show as themselves, and anything else,
        /// including null items allowed by AllowNulls, shows null.
        /// </summary>
        private string GetValueName(object value)
        {
            if (value is string result)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Handles the single-selection column list. It reads only the first item and clears
        /// ColumnName when the selection is empty, then always advances to step 2.
        /// </summary>
        private async Task HandleColumnNameChanged(IEnumerable<object> items)
        {
            try
            {
                if (Filter == null)
                {
                    throw new ArgumentNullException("Filter is null.");
                }

                // The previous name is captured so that choosing the same column again keeps the
                // values already picked.
                var previousColumnName = Filter.ColumnName;

                if (items.FirstOrDefault() is SuperColumn column)
                {
                    Filter.ColumnName = column.ColumnName;
                }
                else
                {
                    Filter.ColumnName = null;
                }

                // Values picked for another column no longer apply.
                if (previousColumnName != Filter.ColumnName)
                {
                    Filter.CompareArray = null;
                    ValidValues = false;
                }

                // When CaseView is null, temp is null and SelectedColumns ends up as a one-element
                // list holding null.
                var temp = CaseView?.Log.GetColumn(Filter.ColumnName);

                SelectedColumns = new List<SuperColumn>(1) { temp };

                await MoveNext();
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Handles the multi-selection value list by turning every item into a string through
        /// interpolation, so a null item becomes an empty string; for example, "A" and null give a
        /// compare array of "A" and "".
        /// </summary>
        private async Task HandleValuesChanged(IEnumerable<object> items)
        {
            try
            {
                if (Filter == null)
                {
                    throw new ArgumentNullException("Filter is null.");
                }

                List<string> valid = new List<string>();

                foreach (var item in items)
                {
                    valid.Add($"{item}");
                }

                // An empty selection clears ValidValues, which disables Submit and Update again.
                ValidValues = valid.Count != 0;

                Filter.CompareArray = valid.ToArray();
                // Yields once before the re-render is requested on the renderer's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Hands the working Filter instance itself to the parent, not a copy.
        /// </summary>
        private async Task Submit()
        {
            if (ValidValues)
            {
                await OnSubmit.InvokeAsync(Filter);
            }
            else
            {
                MessageService.ShowError("A valid value a required.");
            }
        }

        /// <summary>
        /// Does nothing in create mode. The assignment happens before the validity check, so the
        /// block holds the edited filter even when the error is shown instead of OnUpdate.
        /// </summary>
        private async Task Update()
        {
            if (ExistingFilter == null)
            {
                return;
            }

            ExistingFilter.Filter = Filter;

            if (ValidValues)
            {
                await OnUpdate.InvokeAsync(ExistingFilter);
            }
            else
            {
                MessageService.ShowError("A valid value a required.");
            }
        }

        private async Task Cancel()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Advances one step. On arriving at step 2 it refills ValidActivities from the column's
        /// existing values with no limit on their number.
        /// </summary>
        private async Task MoveNext()
        {
            try
            {
                CurrentStep++;

                if (CurrentStep == 2)
                {
                    // This is not pretty but load the list with valid values

                    ValidActivities = new List<string>();

                    if (CaseView != null)
                    {
                        if (Filter?.ColumnName != null)
                        {
                            var values = FilterAttribute.GetExistingValues(CaseView, Filter.ColumnName, int.MaxValue);

                            // Each item goes through a dynamic call to List<string>.Add; a value
                            // that is not a string fails at run time, and the catch shows the
                            // error after CurrentStep has already changed.
                            foreach (dynamic item in values)
                            {
                                ValidActivities.Add(item);
                            }
                        }
                    }
                }

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// Has no lower bound. It is reachable only from the Back button, which exists only on step
        /// 2 in create mode, so it always lands on step 1.
        /// </summary>
        private async Task MoveBack()
        {
            CurrentStep--;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The integers passed to the builder are Blazor render-tree sequence numbers: each call
        /// site keeps its own fixed number so that diffing can match frames between renders.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder __builder2)
        {
            switch (CurrentStep)
            {
                case 1:
                    __builder2.AddMarkupContent(7, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Select Attribute</div>");
                    break;

                case 2:
                    __builder2.AddMarkupContent(8, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Select Value</div>");
                    break;
            }
        }

        private void BuildBody(RenderTreeBuilder __builder2)
        {
            // Step 1 is a single-select over ValidColumns, and step 2 a multi-select over
            // ValidActivities. Both report their choice through OnSubmit to the matching handler.
            switch (CurrentStep)
            {
                case 1:
                    __builder2.OpenComponent<SuperListSelector>(10);
                    __builder2.AddComponentParameter(11, "DisplayNameSelector",
                        (Func<object, string?>)((object x) => { return GetColumnName(x); }));
                    __builder2.AddComponentParameter(12, "MultipleSelectionMode", false);
                    __builder2.AddComponentParameter(13, "SelectedItems", SelectedColumns);
                    __builder2.AddComponentParameter(14, "Items", ValidColumns);
#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
                    __builder2.AddComponentParameter(15, "OnSubmit",
                        EventCallback.Factory.Create<IEnumerable<object>?>((object)this, new Func<IEnumerable<object>, Task>((async (IEnumerable<object> x) =>
                        {
                            await HandleColumnNameChanged(x);
                        }))));
#pragma warning restore CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
                    __builder2.CloseComponent();
                    break;

                case 2:
                    __builder2.OpenComponent<SuperListSelector>(16);
                    __builder2.AddComponentParameter(17, "DisplayNameSelector",
                        (Func<object, string?>)((object x) => { return GetValueName(x); }));
                    __builder2.AddComponentParameter(18, "MultipleSelectionMode", true);
                    // A string array, such as the one HandleValuesChanged stores, passes the
                    // as-cast through array covariance, so earlier picks show as selected; a null
                    // array passes null.
                    __builder2.AddComponentParameter(19, "SelectedItems", (Filter?.CompareArray as IEnumerable<object>)!);
                    __builder2.AddComponentParameter(20, "Items", ValidActivities);
                    __builder2.AddComponentParameter(21, "AllowNulls", true);
#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
                    __builder2.AddComponentParameter(22, "OnSubmit",
                        EventCallback.Factory.Create<IEnumerable<object>?>((object)this, new Func<IEnumerable<object>, Task>((async (IEnumerable<object> x) =>
                        {
                            await HandleValuesChanged(x);
                        }))));
#pragma warning restore CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
                    __builder2.CloseComponent();
                    break;
            }
        }

        /// <summary>
        /// Cancel is always shown. Step 1 adds Next, enabled only once a column name is set. Step 2
        /// shows Update in edit mode, and otherwise a spacer, Back and Submit, with Update and
        /// Submit enabled only when ValidValues is true.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder __builder2)
        {
            __builder2.OpenElement(24, "div");
            __builder2.AddAttribute(25, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
            __builder2.OpenComponent<SuperButton>(26);
            __builder2.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            __builder2.AddComponentParameter(28, "ButtonStyle", ButtonStyle.Outlined);
            __builder2.AddComponentParameter(29, "ButtonClassColor", "danger");
            __builder2.AddAttribute(30, "ChildContent",
                (RenderFragment)((__builder3) =>
                {
                    __builder3.AddMarkupContent(31, "\r\n                Cancel\r\n            ");
                }));
            __builder2.CloseComponent();
            switch (CurrentStep)
            {
                case 1:
                    __builder2.OpenComponent<SuperButton>(32);
                    __builder2.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveNext));
                    __builder2.AddComponentParameter(34, "Disabled", string.IsNullOrWhiteSpace(Filter?.ColumnName));
                    __builder2.AddAttribute(35, "ChildContent",
                        (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddMarkupContent(36, "\r\n                        Next\r\n                    ");
                        }));
                    __builder2.CloseComponent();
                    break;

                case 2:
                    if (EditMode)
                    {
                        __builder2.OpenComponent<SuperButton>(37);
                        __builder2.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
                        __builder2.AddComponentParameter(39, "Disabled", !ValidValues);
                        __builder2.AddAttribute(40, "ChildContent",
                            (RenderFragment)((__builder3) =>
                            {
                                __builder3.AddMarkupContent(41, "\r\n                            Update\r\n                        ");
                            }));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.AddMarkupContent(42, "<div>&nbsp;</div>\r\n                        ");
                        __builder2.OpenComponent<SuperButton>(43);
                        __builder2.AddComponentParameter(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveBack));
                        __builder2.AddAttribute(45, "ChildContent",
                            (RenderFragment)((__builder3) =>
                            {
                                __builder3.AddMarkupContent(46, "\r\n                            Back\r\n                        ");
                            }));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(47, "\r\n                        ");
                        __builder2.OpenComponent<SuperButton>(48);
                        __builder2.AddComponentParameter(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                        __builder2.AddComponentParameter(50, "Disabled", !ValidValues);
                        __builder2.AddAttribute(51, "ChildContent",
                            (RenderFragment)((__builder3) =>
                            {
                                __builder3.AddMarkupContent(52, "\r\n                            Submit\r\n                        ");
                            }));
                        __builder2.CloseComponent();
                    }

                    break;
            }

            __builder2.CloseElement();
        }

        /// <summary>
        /// The dialog is always shown, and closing it goes through Cancel so the parent decides
        /// what happens. Header, body and footer use sequence ranges 7–8, 10–22 and 24–52, which
        /// sit between this method's own numbers so they never overlap.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<SuperDialog>(0);
            __builder.AddComponentParameter(1, "IsDialogShown", true);
            __builder.AddComponentParameter(2, "HideCloseButton", true);
            __builder.AddComponentParameter(3, "Width", "50%");
            __builder.AddComponentParameter(4, "Height", "50%");
            __builder.AddComponentParameter(5, "OnCloseDialog", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Cancel));
            __builder.AddAttribute(6, "Header", (RenderFragment)((__builder2) => { BuildHeader(__builder2); }));
            __builder.AddAttribute(9, "Body", (RenderFragment)((__builder2) => { BuildBody(__builder2); }));
            __builder.AddAttribute(23, "Footer", (RenderFragment)((__builder2) => { BuildFooter(__builder2); }));
            __builder.CloseComponent();
        }
    }
}
