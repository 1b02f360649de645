/*
 * Shows the variants from a CalculatorVariantsOutput as a sortable, searchable table and opens
 * case details for a clicked variant. OnInitialized creates the schema and then fills one row per
 * variant. OnParametersSet rebuilds the table only when a different VariantsOutput instance
 * arrives. BuildRenderTree passes the table, the duration formatter and the link styles to
 * SuperDataTableGrid. A cell selection reaches HandleOnVariantClick, which narrows CaseView to
 * that variant and publishes a ShowDataDialogEvent on the session bus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.Super;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.BlockViews.CommonViews.CaseFrequencyByVariant;

public class CaseFrequencyByVariantGrid : ComponentBase
{
    [Inject]
    public required ISessionBus SessionBus { get; set; }

    [Inject]
    public required SharedComponentData ComponentData { get; set; }

    [Parameter]
    public string GridHeight { get; set; } = "100%";

    [Parameter]
    public CalculatorVariantsOutput VariantsOutput { get; set; }

    [Parameter]
    public SuperCaseView CaseView { get; set; }

    [Parameter]
    public Guid InvestigationId { get; set; }

    private SuperCaseView VariantCaseView { get; set; }
    /// <summary>
    /// Starts at 0.1; OnParametersSet replaces it with the highest variant Percent, e.g. variants
    /// at 0.4 and 0.25 give 0.4.
    /// </summary>
    private double MaxPercent { get; set; } = 0.1;
    /// <summary>
    /// Null until OnInitialized; each rebuild replaces the whole table rather than clearing rows.
    /// </summary>
    private DataTable Data { get; set; }
    /// <summary>
    /// Set only when the table has rows; otherwise it keeps its previous value, which is null at
    /// first.
    /// </summary>
    private List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; set; }
    /// <summary>
    /// Compared by reference, so changing the contents of the same instance does not rebuild the
    /// table.
    /// </summary>
    private CalculatorVariantsOutput LoadedVariantsOutput { get; set; }

    private GridSortResult SortOption { get; set; }

    public IDisplayFormatter TimespanFormatter { get; private set; }
    public List<SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }

    protected override void OnInitialized()
    {
        // The culture comes from the browser locale; CultureInfo throws CultureNotFoundException
        // for an unknown name.
        TimespanFormatter = DisplayFormatterFactory.CreateFormatter(DisplayFormat.TimeAuto, new DisplayFormatterOption {Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal)});
        ColumnFormatters = new List<SuperDataTableColumnFormatter>
        {
            new SuperDataTableColumnFormatter
            {
                // Must match the DataTable column name so the grid formats the raw TimeSpan values
                // with TimeAuto.
                ColumnName = "AverageDuration",
                Format = DisplayFormat.TimeAuto,
                DisplayName = "Average Duration"
            }
        };
        // The table schema must exist before SetData fills rows, since SetData returns early when
        // Data is null. The output is noted as loaded, so the first OnParametersSet does not
        // build the same table again.
        InitializeDataTable();
        SetData();
        LoadedVariantsOutput = VariantsOutput;
    }

    /// <summary>Add variants from VariantsOutput to the Data DataTable</summary>
    private void SetData()
    {
        if (Data == null)
        {
            return;
        }
        // With no output or no variants the table stays empty, but the link style step still runs.
        if (VariantsOutput != null && VariantsOutput.Variants != null)
        {
            foreach (var variantsOutput in VariantsOutput.Variants)
            {
                var row = Data.NewRow();
                row["Variant"] = variantsOutput.VariantName;
                row["Events"] = variantsOutput.EventCount;
                row["Count"] = variantsOutput.Count;
                // Percent is stored as preformatted text, because its column was added without a
                // type and so holds strings.
                row["Percent"] = valdetor.Shared.Helpers.GetFormatHelper.GetFormattedPercentage(variantsOutput.Percent);
                row["AverageDuration"] = variantsOutput.AverageDuration;
                Data.Rows.Add(row);
            }
        }
        SetLinkStyle();
    }

    /// <summary>
    /// Returns an empty string for a missing duration, and null if OnInitialized has not yet
    /// created the formatter.
    /// </summary>
    private string GetFormattedDuration(TimeSpan? duration)
    {
        if (!duration.HasValue)
        {
            return string.Empty;
        }
        return TimespanFormatter?.Format((object) duration);
    }

    private void InitializeDataTable()
    {
        Data = new DataTable();
        // Variant must stay the first column, because SetLinkStyle links Columns[0].
        Data.Columns.Add(new DataColumn("Variant"));
        Data.Columns.Add(new DataColumn("Events",typeof(int)));
        Data.Columns.Add(new DataColumn("Count", typeof(int)));
        Data.Columns.Add(new DataColumn("AverageDuration", typeof(TimeSpan)));
        Data.Columns.Add(new DataColumn("Percent"));
    }

    protected override void OnParametersSet()
    {
        // Just after OnInitialized the references already match, so the first parameter pass does
        // not rebuild the table.
        if (!ReferenceEquals(VariantsOutput, LoadedVariantsOutput))
        {
            LoadedVariantsOutput = VariantsOutput;
            InitializeDataTable();
            SetData();
        }
        // This recomputes MaxPercent on every parameter pass, even when the table was not rebuilt.
        if (VariantsOutput != null && VariantsOutput.Variants != null && VariantsOutput.Variants.Length > 0)
        {
            MaxPercent = VariantsOutput.Variants.Max(v => v.Percent);
            StateHasChanged();
        }
    }

    /// <summary>Set the sort option to Variants column from the Data DataTable instead of DisplayData DataTable</summary>
    private GridSortResult SetSortOption()
    {
        // Needs Data to be initialized, because Data.Columns is read directly.
        return  new GridSortResult
        {
            Column = Data.Columns["Variant"],
            SortOrder = GridSortOrder.Ascending
        };
    }

    /// <summary>Sets the link style to the Variant column</summary>
    private void SetLinkStyle()
    {
        if (Data.Rows.Count > 0)
        {
            ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>
            {
                new SuperDataTableLinkColumnStyle
                {
                    ColumnName = Data.Columns[0].ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                }
            };
        }
    }

    private void HandleOnVariantClick(GridSelectionResult args)
    {
        if (args != null)
        {
            // Any selected cell resolves through its row's Variant value, compared as a string. If
            // names repeat, the first match wins; with no match, nothing is published.
            var variant = VariantsOutput.Variants.FirstOrDefault(v => v.VariantName == $"{args.Row["Variant"]}");
            if (variant == null)
            {
                return;
            }
            var variantSpecificCaseView = new FilterSelectedVariant
            {
                Variant = variant.Variant
            };
            // The filter narrows the full CaseView to cases of the chosen variant.
            var caseView = variantSpecificCaseView.Filter(this.CaseView);
            this.VariantCaseView = caseView;
            this.SessionBus.Publish(new ShowDataDialogEvent
            {
                CaseView = VariantCaseView,
                InvestigationId = this.InvestigationId
            });
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until a variants array is present.
        if (VariantsOutput != null && VariantsOutput.Variants != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "height:" + GridHeight);
            builder.OpenComponent<SuperDataTableGrid>(2);
            builder.AddComponentParameter(3, "GridData", Data);
            builder.AddComponentParameter(4, "EnableSearch", true);
            builder.AddComponentParameter(5, "EnableSort", true);
            builder.AddComponentParameter(6, "EnableFooter", true);
            builder.AddComponentParameter(7, "ColumnFormatters", ColumnFormatters);
            builder.AddComponentParameter(8, "LinkedColumnStyles", ValidLinkColumns);
            builder.AddComponentParameter(9, "SelectionMode", GridSelectionMode.Cell);
            // With this component as the receiver, Blazor re-renders it after each selection
            // callback.
            builder.AddComponentParameter(10, "OnDataSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleOnVariantClick));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
