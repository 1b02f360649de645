/*
 * Renders a calculator block as its description plus, when the block has a single-table output, a
 * data grid of that table. On initialization it subscribes to the block's ExecutedEvent and calls
 * SetData; each later execution calls SetData again, and Dispose unsubscribes. SetData rewrites
 * each cell of the "value" column as a string formatted by GetFormatHelper, using the tenant for
 * date and number types. Errors in the setup path and in SetData go to RaiseException.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Extensions;
using valdetor.Shared.Helpers;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using valdetor.Super.Components.Grid.SuperDataTable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Data;

namespace valdetor.CalculatorViews.Info
{
    public class CalculatorDataInformationDisplay : ValdetorViewBase, IDisposable
    {
        public ValdetorGenericGridOptions Options
        {
            get; set;
        }

        public DataTable Data { get; set; }

        public Guid UpdateKey { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    Options = new ValdetorGenericGridOptions
                    {
                        Id = $"DataInformation_{ExistingBlock.BlockId}",
                        AutoFit = false,
                        TooltipVisible = true,
                        Height = "200px",
                        AllowPaging = false,
                        ExportExcel = true
                    };
                    // The block's event keeps a reference to this handler until Dispose removes
                    // it.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                    SetData();
                }
            }
            catch (Exception e)
	        {
                RaiseException(e);
            }
        }

        private void OnBlockExecuted(BaseBlock block) => SetData();

        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        private void SetData()
        {
            try
            {
                // Data is cleared first, so an output without exactly one table, or a failure
                // below, leaves no grid rendered, because BuildRenderTree checks Data for null.
                Data = null;

                // If ExistingBlock is not a CalculatorBlock, block is null and the next line
                // throws. The catch passes that exception to RaiseException.
                var block = ExistingBlock as CalculatorBlock;
                if (block.OutputData != null && block.OutputData.HasSingleTable())
                {
                    var table = block.OutputData.GetFirstTable();

                    // Apply formatting to the 'value' column based on tenant settings
                    foreach (DataRow row in table.Rows)
                    {
                        // Field<object> returns null for DBNull, which
                        // FormatValueWithTenantSettings turns into an empty string.
                        var value = row.Field<object>("value");
                        row["value"] = FormatValueWithTenantSettings(value);
                    }

                    Data = table;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// The type checks run in order, and only DateTime, DateTimeOffset, double, decimal and
        /// float get the tenant-aware overloads. For example, 12.5m takes the decimal branch with
        /// TenantId. An int or a string goes through dynamic dispatch with no tenant. If no
        /// overload matches at runtime, the binder throws, and SetData's catch handles the
        /// exception.
        /// </summary>
        private string FormatValueWithTenantSettings(object value)
        {
            if (value == null)
                return string.Empty;

            // Format based on type
            if (value is DateTime dateTime)
                return GetFormatHelper.GetFormattedValue(dateTime, tenantId: TenantId);

            if (value is DateTimeOffset dateTimeOffset)
                return GetFormatHelper.GetFormattedValue(dateTimeOffset, tenantId: TenantId);

            if (value is double doubleValue)
                return GetFormatHelper.GetFormattedValue(doubleValue, tenantId: TenantId);

            if (value is decimal decimalValue)
                return GetFormatHelper.GetFormattedValue(decimalValue, tenantId: TenantId);

            if (value is float floatValue)
                return GetFormatHelper.GetFormattedValue(floatValue, tenantId: TenantId);

            // For other types, pick the matching overload at runtime
            return GetFormatHelper.GetFormattedValue((dynamic)value);
        }

        private void HandleOnDisplayException(Exception ex)
        {
            RaiseException(ex);
        }

        /// <summary>
        /// The description renders whenever a block is present. The grid renders only when SetData
        /// produced a table.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();

                if (Data != null)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "id", $"block-display-{ExistingBlock.BlockId}");
                    builder.AddAttribute(4, "class", "tw-w-full tw-flex-1 tw-mt-4");
                    builder.AddAttribute(5, "style", "height: 500px; max-height: 550px");
                    builder.OpenComponent<SuperDataTableGrid>(6);
                    builder.AddComponentParameter(7, "GridData", Data);
                    builder.AddComponentParameter(8, "EnableSearch", true);
                    builder.AddComponentParameter(9, "EnableSort", true);
                    builder.AddComponentParameter(10, "EnableFooter", true);
                    builder.AddComponentParameter(11, "SelectionMode", GridSelectionMode.None);
                    builder.AddComponentParameter(12, "EnableExport", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }
}
