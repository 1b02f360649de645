/*
 * Turns a DurationStats result into a grid with one row per measured duration, and opens a
 * case-detail dialog when a grid cell is double-clicked. Each row holds the case id, the start and
 * end activity, the formatted duration, the whole days and each visible case column. OnInitialized
 * sets the case id column name and then builds Data and Options once through SetData, and
 * BuildRenderTree shows the grid only when Data was built. A double-click reads the case id from
 * the clicked row, runs CalculatorShowCaseData against CaseView and stores the resulting case row,
 * which turns on ShowCaseData so the next render adds the dialog. HandleCloseDialog clears that
 * state again.
 */
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using System.Data;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.DashboardComponents;
using valdetor.Engine.FilterAndCalculator.Calculators.ShowData;
using valdetor.Super.Components.Dialog;
using valdetor.BlockViews.CommonViews;


namespace valdetor.CalculatorViews.Durations
{
    /// <summary>
    /// Display Common Duration.
    /// </summary>
    public class CommonDurationDisplayGrid: ComponentBase
    {
        /// <summary>
        /// Stats.
        /// </summary>
        [Parameter] public DurationStats Stats { get; set; }

        /// <summary>
        /// Case View.
        /// </summary>
        [Parameter] public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// Log and MessageService are used only in the double-click handler, to record an error and
        /// show it to the user.
        /// </summary>
        [Inject] private ILogger<CommonDurationsDisplay> Log { get; set; }
        [Inject] private MessageService MessageService { get; set; }

        /// <summary>
        /// Data.
        /// </summary>
        public List<ExpandoObject> Data { get; set; }

        /// <summary>
        /// Selected Row GridData.
        /// </summary>
        public List<ExpandoObject> SelectedRowGridData { get; set; }

        /// <summary>
        /// Show Case Data.
        /// </summary>
        public bool ShowCaseData { get; set; }

        /// <summary>
        /// Selected Case Row.
        /// </summary>
        public SuperCaseRow SelectedCaseRow { get; set; }

        /// <summary>
        /// Selected Row Case Id Value.
        /// </summary>
        public string SelectedRowCaseIdValue { get; set; }

        /// <summary>
        /// Built together with Data in SetData and passed to the grid unchanged, so it stays null
        /// whenever Data does.
        /// </summary>
        private ValdetorGenericGridOptions Options { get; set; }

        /// <summary>
        /// Mapped CaseId Column.
        /// </summary>
        public string MappedCaseIdColumnName { get; set; }

        /// <summary>
        /// Get called on load.
        /// </summary>
        protected override void OnInitialized()
        {
			// This name is used as the first grid column, as the key in every row and as
			// CaseIdColumnName for the grid and the dialog, so it must be set before SetData runs.
			MappedCaseIdColumnName = "CaseID";
			{
	            SetData();
			}
        }

        /// <summary>
        /// Set Data.
        /// </summary>
        private void SetData()
        {
			// When Stats or its Durations is null, Data stays null and BuildRenderTree shows the
			// No Data markup instead of the grid.
			if (Stats != null && Stats.Durations != null)
			{
				Data = new List<ExpandoObject>();

				// The column order is five fixed columns followed by every case column that is not
				// hidden, in CaseTable order; the grid takes its columns from this list.
				List<string> ColumnNames = new List<string>();
				ColumnNames.Add(MappedCaseIdColumnName);
				ColumnNames.Add("Start Activity");
				ColumnNames.Add("End Activity");
				ColumnNames.Add("Duration");
				ColumnNames.Add("Days");
                foreach (SuperColumn column in CaseView.CaseTable.ColumnList)
                {
                    if (column.Hidden == false)
                    {
						ColumnNames.Add(column.ColumnName);
					}
				}

				// The row count is capped. With 1,000,005 durations, the loop stops once the
				// counter reaches 1,000,000, and the last five durations are left out.
				int NumberOfRows = 0;
				int MaximumNumberOfRows = 1000000;

				foreach (var duration in Stats.Durations)
				{
					var newRow = new ExpandoObject();

					// TryAdd keeps the first value stored under a key. A visible case column whose
					// name matches a fixed column such as "Duration" therefore leaves the computed
					// value in place.
					newRow.TryAdd(MappedCaseIdColumnName, duration.Case.CaseIdString);
					newRow.TryAdd("Start Activity", duration.StartEvent.Activity);
					newRow.TryAdd("End Activity", duration.EndEvent.Activity);
					newRow.TryAdd("Duration", valdetor.Shared.Utils.FormattingHelper.FormatTimeSpan(duration.Duration));
					// Whole days, rounded down: a duration of 2 days 23 hours has a TotalDays of
					// about 2.96, which gives 2.
					newRow.TryAdd("Days", Math.Floor(duration.Duration.TotalDays));

					foreach (SuperColumn column in CaseView.CaseTable.ColumnList)
					{
						if (column.Hidden == false)
						{
							// A column with no name gets no cell in the row.
							if (column.ColumnName != null)
							{
								// The "{0}" format turns any case value into text, and a null
								// value becomes an empty string.
								string value = String.Format("{0}", duration.Case.GetValue(column.ColumnName));
								newRow.TryAdd(column.ColumnName, value);
							}
						}
					}
					Data.Add(newRow);

					NumberOfRows++;
					if (NumberOfRows == MaximumNumberOfRows)
						break;
				}


                // The Guid suffix gives every grid instance its own id, even when the same stats
                // are shown twice.
                Options = new ValdetorGenericGridOptions()
                {
                    Id = $"CaseDuration_{Guid.NewGuid()}",
                    EnableFiltering = true,
                    AllowPaging = true,
                    TooltipVisible = true,
                    ColumnNames = ColumnNames,
                    Height = "calc(100%)",
                    CaseIdColumnName = MappedCaseIdColumnName
                };
			}
		}

        /// <summary>
        /// The tuple carries the clicked row, the grid's current data and the name of the column
        /// that holds the case id; the row is read as a string-keyed dictionary.
        /// </summary>
        private void HandleCellDoubleClicked ((object row, List<ExpandoObject> gridData, string searchColumnName) doubleClickEventData)
        {
	        try
	        {
		        if (doubleClickEventData.row != null)
		        {
			        // The lookup uses the column name supplied by the grid, not
			        // MappedCaseIdColumnName, although SetData passes that name to the grid as its
			        // case id column.
			        if ((doubleClickEventData.row as IDictionary<string, object>).TryGetValue(doubleClickEventData.searchColumnName, out object result))
			        {
				        // Convert.ToString gives the id as text whatever type the cell stores.
				        SelectedRowCaseIdValue = Convert.ToString(result);
				        var showCase = new CalculatorShowCaseData(SelectedRowCaseIdValue);
				        // The case row is resolved against the whole CaseView, not just against
				        // the rows shown in the grid.
				        var outputRow = showCase.Calculate(CaseView);

						SelectedCaseRow = outputRow.CaseRow;
						SelectedRowGridData = doubleClickEventData.gridData;
						// Set last, after the row and data are stored, so that the render it
						// triggers can already fill the dialog.
						ShowCaseData = true;
					}
			        else
			        {
				        // A missing case id column is handled by the catch below, which turns it
				        // into a logged, user-visible error message.
				        throw new ArgumentNullException("Cannot map CaseId Column Name");
			        }
		        }
	        }
	        catch (Exception ex)
	        {
		        // The log entry names the class and the current method, and the same exception is
		        // then shown through MessageService.
		        Log.LogError(ex, $"{this.GetType().Name}::{MethodInfo.GetCurrentMethod()}");
		        MessageService.ShowError(ex);
	        }
        }

        /// <summary>
        /// Close Dialog call close dialog.
        /// </summary>
        public void HandleCloseDialog()
        {
	        // All four fields are reset, so the next render drops the dialog and the next
	        // double-click starts from empty state.
	        SelectedCaseRow = null;
	        SelectedRowGridData = null;
	        ShowCaseData = false;
	        SelectedRowCaseIdValue = null;
        }

        /// <summary>
        /// Render the grid and the case data dialog.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Data != null)
            {
                // The sequence numbers are fixed constants, so the renderer can match each
                // component across renders.
                builder.OpenComponent<ValdetorGenericGrid>(0);
                builder.AddAttribute(1, "Options", Options);
                builder.AddAttribute(2, "Data", Data);
                builder.AddAttribute(3, "OnCellDoubleClicked",
                    EventCallback.Factory.Create<(object, List<ExpandoObject>, string)>(this, HandleCellDoubleClicked));
                builder.CloseComponent();
                // The dialog is added beside the grid and only while ShowCaseData is set; the grid
                // stays rendered underneath it.
                if (ShowCaseData)
                {
                    builder.OpenComponent<SuperDialog>(4);
                    builder.AddAttribute(5, "Width", "95%");
                    builder.AddAttribute(6, "Height", "95%");
                    builder.AddAttribute(7, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCloseDialog));
                    // If no case row was resolved, the dialog still opens but its body is empty.
                    builder.AddAttribute(8, "Body", (RenderFragment)(bodyBuilder =>
                    {
                        if (SelectedCaseRow != null)
                        {
                            bodyBuilder.OpenComponent<CommonCaseDataDisplay>(9);
                            bodyBuilder.AddAttribute(10, "CaseRow", SelectedCaseRow);
                            bodyBuilder.AddAttribute(11, "CaseView", CaseView);
                            bodyBuilder.AddAttribute(12, "CaseIdColumnName", MappedCaseIdColumnName);
                            bodyBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                // Shown when SetData had no stats or durations to build from.
                builder.AddMarkupContent(13, "<span>\r\n        No Data\r\n    </span>");
            }
        }
    }
}
