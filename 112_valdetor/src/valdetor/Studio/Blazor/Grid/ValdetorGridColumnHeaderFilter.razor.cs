/*
 * Drives a grid column header's filter dropdown, where each value of the column can be checked or
 * unchecked. Each time parameters are set, it rebuilds a working list of checked values and the
 * select-all flag from FilterList. The checkbox and select-all handlers change only that working
 * list. OK writes the list back into the same FilterList instance, raises OnAdd with it, and then
 * closes the dropdown. Cancel only closes the dropdown and does not rebuild the working list from
 * FilterList. Handled exceptions set Error and are passed to OnException.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown;
using valdetor.Studio.Blazor.SimpleComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.Grid
{
  public partial class ValdetorGridColumnHeaderFilter : ComponentBase
  {
    private const string FILTER_DROPDOWN_CSS = "tw-absolute tw-mt-2 tw-bg-background tw-rounded-lg tw-shadow-lg tw-w-80 tw-z-50 tw-font-Poppins tw-text-sm tw-text-secondary";
    /// <summary>
    /// This constant and the next one repeat FILTER_DROPDOWN_CSS and add a left or right anchoring
    /// class.
    /// </summary>
    private const string FILTER_DROPDOWN_CSS_LEFT = "tw-absolute tw-mt-2 tw-bg-background tw-rounded-lg tw-shadow-lg tw-w-80 tw-z-50 tw-font-Poppins tw-text-sm tw-text-secondary tw-left-0";
    private const string FILTER_DROPDOWN_CSS_RIGHT = "tw-absolute tw-mt-2 tw-bg-background tw-rounded-lg tw-shadow-lg tw-w-80 tw-z-50 tw-font-Poppins tw-text-sm tw-text-secondary tw-right-0";

    /// <summary>
    /// OK writes into this instance, so the caller's dictionary changes as well.
    /// </summary>
    [Parameter] public Dictionary<ColumnFilterValue, bool> FilterList { get; set; }
    [Parameter] public EventCallback<Dictionary<ColumnFilterValue, bool>> OnAdd { get; set; }
    [Parameter] public EventCallback<bool> OnToggled { get; set; }
    [Parameter] public EventCallback OnReset { get; set; }
    [Parameter] public FilterPosition Position { get; set; }
    [Parameter] public bool IsFiltered { get; set; }
    [Parameter] public EventCallback<Exception> OnException { get; set; }
    private ValdetorDropdown ValdetorDropdown { get; set; }
    private bool SelectAll { get; set; }
    /// <summary>
    /// This is the working set of checked values; FilterList only changes when OK copies it back.
    /// </summary>
    private List<ColumnFilterValue> SelectedFilters { get; set; }
    private bool Error { get; set; }

    protected override void OnParametersSet()
    {
      try
      {
        // Error is cleared on each parameter set, so an earlier failure does not last once
        // initialization succeeds.
        Error = false;
        InitializeParameters();
      }
      catch (Exception ex)
      {
        Error = true;
        OnException.InvokeAsync(ex);
      }
    }

    private void InitializeParameters()
    {
      // An empty dictionary keeps the LINQ calls and Count comparisons below from failing on null.
      if (FilterList == null)
        FilterList = new Dictionary<ColumnFilterValue, bool>();
      SelectedFilters = FilterList.Where(f => f.Value).Select(f => f.Key).ToList();
      // Any() is needed because All() is true for an empty map. For example, {A:true, B:false}
      // gives SelectedFilters [A] and SelectAll false.
      SelectAll = FilterList.Any() && FilterList.All(f => f.Value);
    }

    private void HandleOnCheckboxChanged(ChangeEventArgs args, ColumnFilterValue filter)
    {
      try
      {
        // A value that is null or does not parse leaves the selection unchanged, but SelectAll is
        // still recomputed.
        if (args.Value != null && bool.TryParse(args.Value.ToString(), out var isSelected))
          SetSelectedFilter(isSelected, filter);

        // The count match works because SelectedFilters holds only FilterList keys and no
        // duplicates; for example, 3 of 3 gives true.
        SelectAll = SelectedFilters?.Count == FilterList?.Count;
      }
      catch (Exception ex)
      {
        Error = true;
        OnException.InvokeAsync(ex);
      }
    }

    private void SetSelectedFilter(bool isSelected, ColumnFilterValue filter)
    {
      if (SelectedFilters == null)
        return;
      if (isSelected)
      {
        // Skipping duplicates keeps the count compared for SelectAll accurate.
        if (!SelectedFilters.Contains(filter))
          SelectedFilters.Add(filter);
      }
      else
        SelectedFilters.Remove(filter);
    }

    private async Task HandleOnFilterMenuToggled(bool toggled)
    {
      await OnToggled.InvokeAsync(toggled);
    }

    private async Task HandleOnOkClicked()
    {
      try
      {
        if (FilterList == null || SelectedFilters == null)
          return;

        // Every key that is not in SelectedFilters becomes false.
        foreach (var filter in FilterList)
          FilterList[filter.Key] = SelectedFilters.Contains(filter.Key);

        await OnAdd.InvokeAsync(FilterList);
        // If OnAdd throws, this line is skipped and the dropdown stays open.
        CloseDropdown();
      }
      catch (Exception ex)
      {
        Error = true;
        await OnException.InvokeAsync(ex);
      }
    }

    private void HandleOnCancelClicked()
    {
      try
      {
        CloseDropdown();
      }
      catch (Exception ex)
      {
        Error = true;
        OnException.InvokeAsync(ex);
      }
    }

    private void CloseDropdown()
    {
      // HandleSelect on the dropdown closes it; nothing happens while no reference is held.
      ValdetorDropdown?.HandleSelect();
    }

    private void HandleOnSelectAllChanged(ChangeEventArgs args)
    {
      try
      {
        if (args.Value == null || !bool.TryParse(args.Value.ToString(), out var isSelected))
          return;

        SelectAll = isSelected;

        if (FilterList != null)
          foreach (var filter in FilterList)
            SetSelectedFilter(SelectAll, filter.Key);

        // A re-render makes every checkbox show the bulk change.
        StateHasChanged();
      }
      catch (Exception ex)
      {
        Error = true;
        OnException.InvokeAsync(ex);
      }
    }

    private async Task HandleOnResetClicked()
    {
      try
      {
        // Reset itself leaves FilterList and SelectedFilters untouched; OnReset handles the rest.
        CloseDropdown();
        await OnReset.InvokeAsync();
      }
      catch (Exception ex)
      {
        Error = true;
        await OnException.InvokeAsync(ex);
      }
    }
  }
}
