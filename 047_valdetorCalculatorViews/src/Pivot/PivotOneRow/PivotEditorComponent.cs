/*
 * Lets a user choose category columns for a pivot and hands the chosen column names, with the
 * aggregation settings, back to the parent component. On initialization it replaces missing lists
 * with empty ones and rebuilds the chosen columns from the incoming name array by matching each
 * name against the available items. The remaining unchosen columns are offered sorted by display
 * name. A drag start stores the dragged column, and an update sends the selected names and
 * aggregates through the callback.
 */
namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
  using Microsoft.AspNetCore.Components;
  using valdetor.Engine.Model.Super;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using valdetor.Engine.Helpers;

  public partial class PivotEditorComponent : ComponentBase
  {
    #region Public Methods

    [Parameter]
    public List<SuperColumn> CategoryItems { get; set; }
    [Parameter]
    public string[] CategoryColumnsArray { get; set; }

    /// <summary>
    /// Not a parameter: filled in OnInitialized from CategoryColumnsArray and kept in that array's
    /// order.
    /// </summary>
    public List<SuperColumn> CategoryColumns { get; set; }
    [Parameter]
    public List<AggregationSettings> AggregateSettings { get; set; }
    [Parameter]
    public EventCallback<PivotColoumnAndAggregateData> OnDataChanged { get; set; }
    [Parameter]
    public SuperCaseView CaseView { get; set; }

    public SuperColumn CurrentCategories { get; set; }

    protected override void OnInitialized()
    {
      if (CategoryItems == null)
      {
        CategoryItems = new List<SuperColumn>();
      }

      if (AggregateSettings == null)
      {
        AggregateSettings = new List<AggregationSettings>();
      }

      if (CategoryColumns == null)
      {
        CategoryColumns = new List<SuperColumn>();
      }

      if (CategoryColumnsArray != null)
      {
        foreach (var item in CategoryColumnsArray)
        {
          // Names with no matching item are skipped, and for duplicate column names the first item
          // wins.
          var columnItem = CategoryItems.FirstOrDefault(x => x.ColumnName == item);

          if (columnItem != null)
          {
            CategoryColumns.Add(columnItem);
          }
        }
      }
    }

    #endregion

    #region Private Methods

    private List<SuperColumn> GetCategoryColumns()
    {
      if (CategoryItems == null || CategoryColumns == null)
      {
        return new List<SuperColumn>();
      }

      // Example: with items A, B, C and A chosen, this returns B and C ordered by DisplayName.
      return CategoryItems
        .Where(c => !CategoryColumns.Any(x => x.ColumnName == c.ColumnName))
        .OrderBy(x => x.DisplayName)
        .ToList();
    }

    private void HandleOnDragStart(SuperColumn item)
    {
      CurrentCategories = item;
    }

    private async Task HandleUpdate()
    {
      // Columns with null or empty names are left out of the array.
      var columnsArray = CategoryColumns?
        .Where(x => !string.IsNullOrEmpty(x.ColumnName))
        .Select(x => x.ColumnName ?? "")
        .ToArray();

      var result = new PivotColoumnAndAggregateData
      {
        ColumnNames = columnsArray,
        Aggregates = AggregateSettings
      };
      await OnDataChanged.InvokeAsync(result);
    }

    #endregion
  }
}
