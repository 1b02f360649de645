/*
 * Renders a small context menu for one clicked grid cell: a header with the column's title, the
 * clicked value, and a "Show Case Data" button that returns the selection through OnShowData. The
 * column is resolved from AttributeName once, in OnInitialized. Helper methods turn the clicked
 * value into an equality filter on that column. One publishes a filtered case view for a data
 * dialog; the other publishes an ad hoc notebook made of a filter block followed by a
 * decision-tree calculator. Null and DBNull values are treated alike throughout: null for
 * filtering and "Blank" for display.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Studio.ShowDataGrid;
using valdetor.Super.Components.Button;

namespace valdetor.BlockViews.CommonViews.ShowData
{
    public class SuperShowDataContextMenu : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public EventCallback<SuperGridSelectionResult> OnShowData { get; set; }

        [Parameter]
        public SuperGridSelectionResult SelectionResult { get; set; }

        [Parameter]
        public string AttributeName { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Looked up once, at initialization. It stays null when AttributeName is null or
        /// whitespace, or when CaseView is null.
        /// </summary>
        public SuperColumn AttributeColumn { get; private set; }

        protected override void OnInitialized()
        {
            if (!string.IsNullOrWhiteSpace(AttributeName))
            {
                AttributeColumn = CaseView?.Log.GetColumn(AttributeName);
            }
        }

        /// <summary>
        /// DBNull is normalised to null so the filter compares against null. For example, a clicked
        /// value "Paris" in column City gives the filter City Equal "Paris", applied to CaseView
        /// and published as a ShowDataDialogEvent.
        /// </summary>
        private void HandleShowData()
        {
            var value = SelectionResult?.Value;
            if (SelectionResult?.Value == null || SelectionResult?.Value is System.DBNull)
                value = null;

            var filter = new FilterAttribute { ColumnName = AttributeColumn?.ColumnName, CompareMethod = CompareMethodEnum.Equal, CompareValue = value };
            var filteredCaseView = filter.Filter(CaseView);

            SessionBus?.Publish(new ShowDataDialogEvent { CaseView = filteredCaseView });
        }

        /// <summary>
        /// Prefers DisplayName and falls back to ColumnName. If neither is set it returns null and
        /// the header renders empty.
        /// </summary>
        private string GetTitle()
        {
            if (!string.IsNullOrWhiteSpace(AttributeColumn?.DisplayName))
            {
                return AttributeColumn.DisplayName;
            }
            if (!string.IsNullOrWhiteSpace(AttributeColumn?.ColumnName))
            {
                return AttributeColumn.ColumnName;
            }

            return null;
        }

        /// <summary>
        /// Display form of the clicked value, where null or DBNull shows as "Blank".
        /// </summary>
        private object GetValue()
        {
            var value = SelectionResult?.Value;
            if (SelectionResult?.Value == null || SelectionResult?.Value is System.DBNull)
                value = "Blank";
            return value;
        }

        /// <summary>
        /// Returns without publishing anything when the column could not be resolved.
        /// </summary>
        private void HandleAddRootCause()
        {
            var blocks = new List<BaseBlock>();

            if (AttributeColumn == null) return;

            var value = SelectionResult?.Value;
            // value and valueName differ only for null or DBNull: value becomes null for the
            // filter, and valueName becomes "Blank" for the titles.
            var valueName = SelectionResult?.Value;
            if (SelectionResult?.Value == null || SelectionResult?.Value is System.DBNull)
            {
                value = null;
                valueName = "Blank";
            }

            // With title "Country" and value "DE", the notebook title is "Root Cause Analysis for
            // cases where 'Country' is 'DE'" and the filter title is "'Country' is 'DE'".
            var outcomeTitle = $"Root Cause Analysis for cases where '{GetTitle()}' is '{valueName}'";
            var filterTitle = $"'{GetTitle()}' is '{valueName}'";

            var filter = new FilterBlock
            {
                Title = "Cases with Attributes",
                Filter = new FilterAttribute
                {
                    ColumnName = AttributeColumn.ColumnName,
                    CompareMethod = CompareMethodEnum.Equal,
                    CompareValue = value,
                }
            };
            blocks.Add(filter);

            // Added after the filter block, so the list order is filter then calculator. Its
            // OutcomeName reuses the filter title text.
            var calculator = new CalculatorBlock
            {
                Title = "Root Cause Analysis",
                Calculator = new CalculatorDecisionTree
                {
                    NumberOfFilters = 1,
                    OutcomeName = filterTitle,
                    AutoInput = true
                }
            };

            blocks.Add(calculator);

            // Passes the Notebook parameter along as the target, together with the two blocks and
            // the generated title.
            SessionBus?.Publish(new OpenAdhocNotebookEvent { Blocks = blocks, TargetNotebook = Notebook, NotebookTitle = outcomeTitle });
        }

        /// <summary>
        /// Builds three stacked sections: a title header, the clicked value, and the action button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-bg-background tw-rounded-lg tw-font-Poppins tw-w-96 tw-shadow-md tw-divide-y tw-divide-containerwrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-1 tw-text-xs tw-flex tw-items-center tw-justify-center tw-font-semibold tw-text-white tw-bg-secondary tw-rounded-t-lg tw-overflow-hidden");
            builder.AddContent(4, GetTitle());
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-3 tw-py-1");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-font-semibold tw-text-secondary tw-text-sm tw-flex tw-flex-col tw-space-y-1 tw-overflow-x-auto");
            builder.OpenElement(10, "div");
            builder.AddContent(11, GetValue());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-w-full tw-flex-col tw-px-2 tw-py-1 tw-space-y-1");
            builder.OpenComponent<SuperButton>(15);
            // Hands back the whole SelectionResult unchanged. In SuperShowDataComponent this opens
            // the case detail dialog.
            builder.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                await OnShowData.InvokeAsync(SelectionResult);
            }));
            builder.AddComponentParameter(17, "FullWidth", true);
            builder.AddComponentParameter(18, "ButtonSize", ButtonSize.Small);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
            {
                // Static markup holding the button's icon and label.
                content.AddMarkupContent(20, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>\r\n                <span>Show Case Data </span></div>");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
