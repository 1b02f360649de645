/*
 * Shows a DataTable in a grid and, when a cell is clicked, configures a single-value selector from
 * that click and previews the selected value in a chosen display format. OnParametersSet checks
 * that the first column can serve as the label column. HandleCellSelection writes the label and
 * value columns and the label text into Selector. It then evaluates Selector against ParentBlock
 * and refreshes the format lists, the numeric flag, the panel types and the preview in that order.
 * BuildRenderTree draws the preview, a format dropdown, an optional absolute-value checkbox, the
 * error line and the grid. These steps share OutputValue, the format lists and
 * Selector.FormatText.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Extensions;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid;
using valdetor.Types.Formatters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.MiscellaneousViews.Dashboard.SelectorDatatableComponents
{
    public class SingleOutputSelectorComponent : ComponentBase
    {
        [Inject]
        public ILogger<SingleOutputSelectorComponent> Log { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        [CascadingParameter]
        public DatatableDashboardBlockEditor Editor { get; set; }

        [Parameter]
        public SelectorSingleValueFromLabel Selector { get; set; }

        /// <summary>
        /// When null, BuildRenderTree renders nothing; the same list is passed to the grid as its
        /// items.
        /// </summary>
        [Parameter]
        public List<DataRow> TableList { get; set; } = null;

        [Parameter]
        public DataTable CurrentDataTable { get; set; }

        /// <summary>
        /// Not a parameter; when set to true, BuildRenderTree returns before drawing anything,
        /// which hides the whole component.
        /// </summary>
        public bool ResetGrid { get; set; } = false;

        [Parameter]
        public int TableIndex { get; set; } = 0;

        [Parameter]
        public CalculatorBlock ParentBlock { get; set; }

        [Inject]
        public required SharedComponentData ComponentData { get; set; }
        /// <summary>
        /// Result of Selector.Select for the last clicked cell, and null until the first successful
        /// click; its OutputValue drives the format lists, the numeric flag, the panel types and
        /// the preview.
        /// </summary>
        public SelectorOutput OutputValue { get; set; } = null;

        public bool IsCurrentOutputValueNumeric { get; private set; }

        [Parameter]
        public SingleValuePanelDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// Maps a format key to its description for non-TimeSpan outputs; the chosen key is stored
        /// in Selector.FormatText, and the map is null whenever the output is a TimeSpan.
        /// </summary>
        public Dictionary<string, string> PreviewFormats { get; private set; } = null;

        public DashboardPanelBase[] DashboardPanelTypes { get; private set; }

        public bool IsValidLabelColumn { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool HasValidLabelColumn { get; private set; }

        public string PreviewText { get; private set; }

        /// <summary>
        /// Used in place of PreviewFormats when the output is a TimeSpan; TimespanFormat tells
        /// BuildRenderTree which of the two lists to draw.
        /// </summary>
        public List<DisplayFormat> TimespanFormats { get; private set; } = null;

        public IDisplayFormatter TimespanFormatter { get; set; } = null;

        public bool TimespanFormat { get; private set; } = false;

        protected override void OnParametersSet()
        {
            // Runs on every parameter update, so a new table is validated again and ErrorMessage
            // is set or cleared before the next render shows it.
            this.HasValidLabelColumn = IsFirstColumnValidLableColumn(CurrentDataTable);
            if (!this.HasValidLabelColumn)
            {
                this.ErrorMessage = "A unique label column is required.";
            }
            else
            {
                this.ErrorMessage = null;
            }
        }

        /// <summary>
        /// Clicking a cell defines the selection: the first column always supplies the label and
        /// the clicked column supplies the value, unless the click was on the label column itself.
        /// </summary>
        private async Task HandleCellSelection(CellSelectionResult<DataRow> args)
        {
            try
            {
                // The label check runs first, so an invalid table reports only ErrorMessage and
                // leaves Selector untouched.
                if (!HasValidLabelColumn)
                {
                    MessageService?.ShowError(ErrorMessage);
                    return;
                }

                if (CurrentDataTable == null)
                {
                    ErrorMessage = "Data N/A";
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                if (ParentBlock == null)
                {
                    MessageService?.ShowError("A valid parent block is required.");
                    return;
                }

                if (Selector == null)
                {
                    MessageService?.ShowError("A valid selector is required.");
                    return;
                }

                string labelColumnName = CurrentDataTable.Columns[0].ColumnName;

                Selector.LabelColumnName = labelColumnName;
                Selector.TableIndex = TableIndex;

                // Example: with columns Region, Sales and Cost, a click on a Region cell picks
                // Sales as the value column and a click on a Cost cell picks Cost; with only one
                // column, the label column is also the value column.
                if (args.ColumnName == labelColumnName && CurrentDataTable.Columns.Count > 1)
                {
                    Selector.ValueColumnName = CurrentDataTable.Columns[1].ColumnName;
                }
                else
                {
                    Selector.ValueColumnName = args.ColumnName;
                }

                // The label text is taken from the clicked row's first-column cell, converted to a
                // string through interpolation.
                var labelValue = $"{args.RowData[Selector.LabelColumnName]}";
                Selector.LabelName = labelValue;

                OutputValue = Selector.Select(ParentBlock);

                // Formats must be refreshed before the OutputFormatChanged call below, because the
                // default format key is read from PreviewFormats.
                GetValidFormats();
                SetCurrentOutputValueType();

                GetValidPanelTypes();
                // Picks the first available format as the default. For a TimeSpan output,
                // PreviewFormats is null, so the Value is null and FormatText becomes an empty
                // string, which PreviewFormat treats as no format key.
                OutputFormatChanged(new ChangeEventArgs { Value = PreviewFormats?.FirstOrDefault().Key });
                PreviewText = PreviewFormat();
                if (Editor != null)
                {
                    // Uses the selected label as the editor's title when the component sits inside
                    // an editor.
                    await Editor.SetTitle(Selector.LabelName);
                }
            }
            catch (Exception e)
            {
                // Any failure while the selector is configured or evaluated is shown to the user
                // rather than rethrown to the grid.
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// Returns false for a null table or a table with no columns; otherwise the check is made
        /// by the selector's static rule for label columns, applied to the first column.
        /// </summary>
        private bool IsFirstColumnValidLableColumn(DataTable dataTable)
        {
            if (dataTable == null)
            {
                return false;
            }

            if (dataTable.Columns.Count < 1)
            {
                return false;
            }

            var firstColumn = dataTable.Columns[0];
            return SelectorSingleValueFromLabel.IsColumnValidAsLabelColumn(dataTable, firstColumn.ColumnName);
        }

        private void GetValidPanelTypes()
        {
            try
            {
                // The 'as' cast yields null when the factory result is not a DashboardPanelBase
                // array, and then no default is applied.
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(OutputValue?.OutputValue) as DashboardPanelBase[];

                if (DashboardPanelTypes != null && DashboardPanelTypes.Length > 0)
                {
                    // Sets a default only when none exists, so an earlier choice survives new cell
                    // clicks; the default is the class name of the first valid panel.
                    if (string.IsNullOrEmpty(Selector?.DefaultPanelType) && Selector != null)
                    {
                        Selector.DefaultPanelType = DashboardPanelTypes.First().GetType().Name;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        /// <summary>
        /// The value is dynamic, so Math.Abs binds at run time to the overload for its actual type.
        /// A non-numeric value throws a binder exception, and a null OutputValue throws. Both are
        /// caught here, logged and shown, and the preview becomes an empty string.
        /// </summary>
        private string PreviewFormat()
        {
            try
            {
                dynamic val = OutputValue.OutputValue;
                // Comparing with true treats missing DisplaySettings the same as the option being
                // off.
                if (DisplaySettings?.CalculateAbsoluteValue == true)
                {
                    val = Math.Abs(val);
                }

                if (Selector != null && !string.IsNullOrEmpty(Selector.FormatText))
                {
                    return GetFormattedPreviewValue(val, Selector.FormatText);
                }

                return GetFormattedPreviewValue(val, null);
            }
            catch (Exception e)
            {
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }

            return string.Empty;
        }

        private void SetCurrentOutputValueType()
        {
            // The cast to object makes the null-conditional call act on the boxed value; a null
            // output gives a null type.
            var type = ((object)OutputValue.OutputValue)?.GetType();
            IsCurrentOutputValueNumeric = type.IsNumericType();
        }

        private void GetValidFormats()
        {
            // All three fields are reset first, so the lists from a previous selection never stay
            // next to the new value's lists.
            TimespanFormat = false;
            PreviewFormats = null;
            TimespanFormats = null;
            if (OutputValue?.OutputValue is TimeSpan)
            {
                TimespanFormats = DisplayFormatterFactory.GetValidFormats(typeof(TimeSpan));
                TimespanFormat = true;
            }
            else
            {
                // Formats are looked up by the value's runtime type, so an int and a decimal
                // output can offer different lists.
                PreviewFormats = GetFormatHelper.GetValidFormats(OutputValue.OutputValue?.GetType());
            }

            // Re-renders so the dropdown matches the new lists straight away.
            StateHasChanged();
        }

        /// <summary>
        /// Event handler that updates the preview display with the currently selected format option.
        /// </summary>
        /// <param name="args">The event args with the values to update the display string with.</param>
        public void OutputFormatChanged(ChangeEventArgs args)
        {
            if (Selector != null)
            {
                // Interpolation turns a null Value into an empty string; the stored key is then
                // used by PreviewFormat for the preview text.
                Selector.FormatText = $"{args.Value}";
                PreviewText = PreviewFormat();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Formats one sample for a TimeSpan option using the browser's locale, which is read again
        /// on each call; an unknown culture name makes the CultureInfo constructor throw.
        /// </summary>
        private string GetFormattedValue(DisplayFormat displayFormat, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var option = new DisplayFormatterOption
            {
                Culture = new CultureInfo(ComponentData.BrowserLocal)
            };

            var formatter = (IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(displayFormat, option);
            return formatter.Format(value);
        }

        /// <summary>
        /// Chooses the formatting path by exact runtime type. Decimal, double and float go through
        /// the overload that also takes the editor's tenant id, which can be null. Every other
        /// type, for example an int of 5, uses the overload without a tenant.
        /// </summary>
        private string GetFormattedPreviewValue(dynamic value, string formatKey)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var tenantId = this.Editor?.EditorWrapper?.TenantId;
            var t = value.GetType();
            if (t == typeof(decimal))
            {
                // Assigning to a typed decimal local makes the compiler bind the decimal overload,
                // while the double and float branches keep a dynamic local and bind at run time.
                decimal d = value;
                return GetFormatHelper.GetFormattedValue(d, formatKey, tenantId);
            }

            if (t == typeof(double))
            {
                var d = value;
                return GetFormatHelper.GetFormattedValue(d, formatKey, tenantId);
            }

            if (t == typeof(float))
            {
                var d = value;
                return GetFormatHelper.GetFormattedValue(d, formatKey, tenantId);
            }

            return GetFormatHelper.GetFormattedValue(value, formatKey);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Without a table, a row list or while a reset is pending, the component renders
            // nothing at all.
            if (CurrentDataTable == null || TableList == null || ResetGrid)
            {
                return;
            }

            const string selectClass = "tw-font-medium tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-gap-4 tw-grid-cols-2 tw-text-lg tw-font-bold tw-font-Poppins tw-py-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-space-x-2");
            // The Output block appears only after a selection has produced a non-null value.
            if (OutputValue != null && OutputValue.OutputValue != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-flex tw-flex-col");
                builder.AddMarkupContent(6, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"previewOutput\">Output</label>");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-flex-1 tw-flex tw-items-center tw-font-medium");
                builder.AddAttribute(9, "id", "previewOutput");
                builder.AddContent(10, PreviewText);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // TimeSpan lists take priority; the two branches use separate sequence numbers, so the
            // diff sees two distinct shapes.
            if (TimespanFormat)
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-flex tw-flex-col");
                builder.AddMarkupContent(13, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"displayFormats\">Display Formats</label>");
                builder.OpenElement(14, "select");
                builder.AddAttribute(15, "id", "displayFormats");
                builder.AddAttribute(16, "class", selectClass);
                builder.AddAttribute(17, "value", Selector.FormatText);
                builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OutputFormatChanged));
                // A disabled placeholder with an empty value is listed first so the select has
                // something to show when FormatText matches no option.
                builder.OpenElement(19, "option");
                builder.AddAttribute(20, "disabled");
                builder.AddAttribute(21, "value");
                builder.AddContent(22, "Please select a value format.");
                builder.CloseElement();
                foreach (var format in TimespanFormats)
                {
                    builder.OpenElement(23, "option");
                    builder.AddAttribute(24, "class", "tw-font-medium");
                    // The option value is the format's string form, and choosing it stores that
                    // string in Selector.FormatText through OutputFormatChanged.
                    builder.AddAttribute(25, "value", $"{format}");
                    builder.AddContent(26, "Value: ");
                    builder.AddContent(27, GetFormattedValue(format, OutputValue.OutputValue));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (PreviewFormats != null)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "tw-flex tw-flex-col");
                builder.AddMarkupContent(30, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"displayFormats\">Display Formats</label>");
                builder.OpenElement(31, "select");
                builder.AddAttribute(32, "id", "displayFormats");
                builder.AddAttribute(33, "class", selectClass);
                builder.AddAttribute(34, "value", Selector.FormatText);
                builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OutputFormatChanged));
                builder.OpenElement(36, "option");
                builder.AddAttribute(37, "disabled");
                builder.AddAttribute(38, "value");
                builder.AddContent(39, "Please select a value format.");
                builder.CloseElement();
                foreach (var format in PreviewFormats)
                {
                    builder.OpenElement(40, "option");
                    builder.AddAttribute(41, "class", "tw-font-medium");
                    builder.AddAttribute(42, "value", format.Key);
                    // Each option shows the current value rendered with that format key, followed
                    // by the key's description.
                    builder.AddContent(43, $"Value: {GetFormattedPreviewValue(OutputValue.OutputValue, format.Key)} | {format.Value}");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // The checkbox appears only for numeric outputs and only when display settings were
            // supplied; its change handler writes the flag straight into DisplaySettings.
            if (IsCurrentOutputValueNumeric && DisplaySettings != null)
            {
                builder.OpenComponent<ValdetorSimpleInputCheckbox>(44);
                builder.AddComponentParameter(45, "LabelText", "Absolute Value");
                builder.AddComponentParameter(46, "Value", DisplaySettings.CalculateAbsoluteValue);
                builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DisplaySettings.CalculateAbsoluteValue = value));
                builder.CloseComponent();
            }

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-red-600 tw-pb-2");
            // The error container is always rendered, so the layout stays the same whether or not
            // a message exists.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.AddContent(50, ErrorMessage);
            }

            builder.CloseElement();

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-flex-1 tw-overflow-hidden tw-w-full");
            // Cell selection mode is what lets each click reach HandleCellSelection with the
            // clicked row and column name.
            builder.OpenComponent<SuperDataGrid<DataRow>>(54);
            builder.AddComponentParameter(55, "Items", (ICollection<DataRow>)TableList);
            builder.AddComponentParameter(56, "GridSelectionMode", ESuperDataGridSelectionMode.Cell);
            builder.AddComponentParameter(57, "GridDataType", ESuperDataGridType.Table);
            builder.AddComponentParameter(58, "AllowSorting", true);
            builder.AddComponentParameter(59, "AllowColumnSelection", false);
            builder.AddComponentParameter(60, "AllowFiltering", true);
            builder.AddComponentParameter(61, "AllowCellSelection", true);
            builder.AddComponentParameter(62, "OnCellClicked", EventCallback.Factory.Create<CellSelectionResult<DataRow>>(this, HandleCellSelection));
            builder.AddComponentParameter(63, "HighlightSelected", true);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                foreach (DataColumn column in CurrentDataTable.Columns)
                {
                    // A column named caseview, in any letter case, is left out of the grid, yet it
                    // stays in the table and can still be read by index.
                    if (column.ColumnName.Equals("caseview", StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    gridBuilder.OpenComponent<SuperDataGridColumn<DataRow>>(65);
                    gridBuilder.AddComponentParameter(66, "Title", column.ColumnName);
                    gridBuilder.AddComponentParameter(67, "ColumnName", column.ColumnName);
                    // Each foreach iteration has its own column variable, so every lambda here and
                    // in the cell template reads its own column and not the last one.
                    gridBuilder.AddComponentParameter(68, "FieldExpression", (Expression<Func<DataRow, object>>)(row => row.Field<object>(column.ColumnName)));
                    gridBuilder.AddAttribute(69, "ChildContent", (RenderFragment<DataRow>)(context => cellBuilder =>
                    {
                        // The cell shows the raw field value, unformatted, so the grid reflects
                        // the table as it is stored.
                        cellBuilder.AddContent(70, context.Field<object>(column.ColumnName));
                    }));
                    gridBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
