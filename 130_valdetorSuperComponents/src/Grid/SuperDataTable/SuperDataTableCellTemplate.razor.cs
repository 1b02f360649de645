/*
 * Renders one body cell of a data-table grid as a td holding a div, built from the DataRow value
 * at the given DataColumn. OnInitialized reads the value once, picks a display formatter (the
 * passed column formatter if there is one, else one chosen by the value's runtime type), formats
 * it, and estimates a width from the text length. BuildRenderTree writes the formatted text, or
 * the raw value when that text is empty, and wires a click to HandleSelected. HandleSelected
 * reports row, column, value and estimated size through OnSelected unless selection is off.
 * Formatting culture comes from the injected SharedComponentData browser locale.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Types.Formatters;
namespace valdetor.Super.Components.Grid.SuperDataTable
{
    public class SuperDataTableCellTemplate : ComponentBase
	{
		[CascadingParameter]
		public SuperDataTableGrid? Grid { get; set; }

		[Parameter]
		public DataColumn? Column { get; set; }

		[Parameter]
		public DataRow? Row { get; set; }

		[Parameter]
		public GridSelectionMode SelectionMode { get; set; }

		[Parameter]
		public EventCallback<GridSelectionResult> OnSelected { get; set; }

		[Parameter]
		public SuperDataTableColumnFormatter? ColumnFormatter { get; set; }

		[Parameter]
		public SuperDataTableLinkColumnStyle? LinkedColumnStyle { get; set; }

		[Parameter]
		public SuperDataTableFreezeColumnStyle? FreezeColumnStyle { get; set; }

		[Inject]
		public required SharedComponentData ComponentData { get; set; }


		public IDisplayFormatter DisplayFormatter { get; set; }

		/// <summary>
		/// The cell id
		/// </summary>
		public string? CellId { get; private set; }

		// The value is the value of the cell
		public Object? Value { get; set; }

		// The display value is the value that is displayed to the user
		public string? DisplayValue { get; set; }

		// This will estimate the cell size based on DisplayValue
		const double BaseTextWidth = 6.65;
		/// <summary>
		/// Width per character used in the estimate; the result is characters times this, reduced
		/// slightly for long text.
		/// </summary>
		public double EstimatedCellSize { get; set; } = BaseTextWidth;

		protected override void OnInitialized()
		{
			// A new Guid gives each cell instance its own DOM id for the inner div, "gridCell-"
			// followed by the Guid text.
			CellId = $"gridCell-{Guid.NewGuid()}";
			// Row and Column must both be set before initialization. Value, display text and size
			// are computed only here, so later parameter changes to this same instance do not
			// refresh them.
			Value = Row[Column];

			// This will take the value and use the FormattedDisplay or Format to get the value that will be displayed to the user
			if (Value != null && Value != DBNull.Value)
			{
				if (ColumnFormatter != null)
				{
					// An explicit column formatter takes priority over type-based defaults. Its
					// culture is built from the browser locale name, so a name CultureInfo does
					// not recognise makes the constructor throw.
					DisplayFormatter = DisplayFormatterFactory.CreateFormatter(ColumnFormatter.Format, new DisplayFormatterOption { Culture = new CultureInfo(ComponentData.BrowserLocal) });
				}
				else
				{
					DisplayFormatter = GetDefualtFormatter(Value);
				}

				// If no formatter results, DisplayValue stays null and rendering falls back to the
				// raw value.
				if (DisplayFormatter != null)
				{
					DisplayValue = DisplayFormatter.Format(Value);
				}
			}
			else
			{
				DisplayValue = String.Empty;
			}

			// create the estimated cell based on text length
			double CellSizePoint = BaseTextWidth;

			// Length comes from the formatted text, or from the raw value's ToString when that
			// text is null or empty, and is 0 for a null value.
			int DisplayValueLength = string.IsNullOrEmpty(DisplayValue) ? Value?.ToString()?.Length ?? 0 : DisplayValue.Length;
			// Longer text gets a smaller per-character width. 10 characters give 10 × 6.65 = 66.5,
			// 30 give 30 × 6.05 = 181.5, and 60 pass both thresholds for 60 × 5.55 = 333.
			if (DisplayValueLength > 25)
			{
				CellSizePoint -= .6;
			}
			if (DisplayValueLength > 50)
			{
				CellSizePoint -= .5;
			}
			EstimatedCellSize = DisplayValueLength * CellSizePoint;
		}

		/// <summary>
		/// Matches on exact runtime type, so unlisted types such as byte or uint fall through to
		/// the text formatter at the end. Culture is the browser locale when ComponentData is set,
		/// else the current thread culture.
		/// </summary>
		private IDisplayFormatter GetDefualtFormatter(object? value)
		{

			CultureInfo culture = CultureInfo.CurrentCulture;

			if (ComponentData != null)
			{
                culture = new CultureInfo(ComponentData.BrowserLocal);
            }

			Type? valueType = value.GetType();
			if(valueType == typeof(DateTime))
			{
				Console.WriteLine("");
			}
			if (valueType != null)
			{
				
				if (valueType == typeof(string))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Text, new DisplayFormatterOption { Culture = culture });
				}
				else if (valueType == typeof(bool)) // Check if value is a boolean
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.TrueFalse, new DisplayFormatterOption { Culture = culture });
				}
				else if (valueType == typeof(DateTime))
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.DateAndTime, new DisplayFormatterOption { Culture = culture });
				}
				else if (valueType == typeof(TimeSpan)) // Check if value is a TimeSpan
				{
					return DisplayFormatterFactory.CreateFormatter(DisplayFormat.TimeSeconds, new DisplayFormatterOption { Culture = culture });

				}
				else if (
					valueType == typeof(int) ||
					valueType == typeof(short) ||
					valueType == typeof(long) ||
					valueType == typeof(float) ||
					valueType == typeof(double) ||
					valueType == typeof(decimal))
				{
					// Numeric columns whose name contains "percent" in any case, such as
					// "DiscountPercent", get the percentage format. Other listed numeric types get
					// the number format.
					if (Column.ColumnName.Contains("percent",StringComparison.OrdinalIgnoreCase))
					{
                        return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Percentage, new DisplayFormatterOption { Culture = culture });
                    }
					else
					{
                        return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Number, new DisplayFormatterOption { Culture = culture });
                    }
				}
			}
			return DisplayFormatterFactory.CreateFormatter(DisplayFormat.Text, new DisplayFormatterOption { Culture = culture });
            
        }

        /// <summary>
        /// With SelectionMode None a click raises nothing; otherwise the result also carries the
        /// width estimate as CellSize.
        /// </summary>
        public async Task HandleSelected(MouseEventArgs args)
		{
			if (SelectionMode != GridSelectionMode.None)
			{
				await OnSelected.InvokeAsync(new GridSelectionResult()
				{
					Row = Row,
                    Column = Column,
                    Value = Value,
                    MouseArgs = args,
                    CellSize = EstimatedCellSize
                });
            }
		}

		/// <summary>
		/// Cell mode highlights only the hovered cell. Row mode uses group-hover, so every cell
		/// under an element marked tw-group highlights together, such as the tr the freeze cell
		/// group renders. None gives an empty string.
		/// </summary>
		public string GetSelectionModeCssClass()
		{
			string selectionStyle = "";
			switch (SelectionMode)
			{
				case GridSelectionMode.None:
					break;
				case GridSelectionMode.Cell:
					selectionStyle = "tw-cursor-pointer hover:tw-bg-containerwrapper-alternate";
					break;
				case GridSelectionMode.Row:
					selectionStyle = "tw-cursor-pointer group-hover:tw-bg-containerwrapper-alternate";
					break;
			}

			return selectionStyle;
		}

		/// <summary>
		/// Returns the frozen column's body-cell classes, or an empty string when no freeze style
		/// was passed for this column.
		/// </summary>
		private string GetFreezeColumnStyle()
		{
			if (FreezeColumnStyle != null)
			{
				return FreezeColumnStyle.ColumnCellStyle;
			}
			
			return string.Empty;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "td");
			// Base classes plus freeze and selection classes; when those are empty only extra
			// spaces remain.
			builder.AddAttribute(1, "class", "tw-overflow-ellipsis tw-overflow-hidden tw-text-bodytext  tw-whitespace-nowrap tw-p-2 tw-font-Roboto tw-font-normal tw-bg-background " + GetFreezeColumnStyle() + " " + GetSelectionModeCssClass());
			builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelected));
			builder.AddAttribute(3, "style", "min-width:200px;");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "id", CellId);
			builder.AddAttribute(6, "class", LinkedColumnStyle == null ? "" : LinkedColumnStyle.StlyeCSS);
			// The two branches use different sequence numbers, 7 and 8, so the diff treats raw and
			// formatted content as distinct frames.
			if (string.IsNullOrEmpty(DisplayValue))
			{
				builder.AddContent(7, Value);
			}
			else
			{
				builder.AddContent(8, DisplayValue);
			}
			builder.CloseElement();
			builder.CloseElement();
		}
	}
}
