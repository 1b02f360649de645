using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.FilterViews.Time.RemoveActivityIfSameDay {
  /// <summary>
  /// FilterRemoveActivityIfSameDayEditor.razor.cs The editor view for the FilterRemoveActivityIfSameDay filter
  /// </summary>
	public class FilterRemoveActivityIfSameDayEditor : ValdetorFilterEditorBase {
    /// <summary>
    /// Source for both dropdowns; stays null until SetDefaultValues runs, and no dropdown renders
    /// while it is null.
    /// </summary>
    private IEnumerable<string> ValidActivities { get; set; }

    private FilterRemoveActivityIfSameDay Filter { get; set; }

    private FilterRemoveActivityIfSameDayValidator Validator { get; set; }

    /// <summary>
    /// While true, BuildRenderTree leaves out the compare dropdown so it is rebuilt with a fresh
    /// Items list.
    /// </summary>
    private bool ResetActivityToCompare { get; set; }

    private bool ResetActivityToRemove { get; set; }

    /// <summary>
    /// This is an over-ride function that is called at the start of the block view is displayed
    /// </summary>
    protected override void OnInitialized() {
      // Created before SetDefaultValues, which writes into this instance, so the order of these
      // steps matters.
      Filter = new FilterRemoveActivityIfSameDay();
      Validator = new FilterRemoveActivityIfSameDayValidator();

      SetDefaultValues( EditorWrapper.CaseView );
    }

    /// <summary>
    /// Obtain the UI parameters from this Filter to display a text representation of this filter
    /// </summary>
    /// <param name="block">A block to obtain the BuilderStrings from</param>
    /// <returns>A collection of key value pairs to customize the generic filter text representation</returns>
    public override Dictionary<string, object> GetParameters( BaseBlock block ) {
      try {
        // A block that is not a FilterBlock throws here and is passed to RaiseException; a filter
        // of another type yields the empty dictionary.
        var filter = ( block as FilterBlock ).Filter as FilterRemoveActivityIfSameDay;
        if ( filter != null ) {
          return new Dictionary<string, object>() {
            { "Activity to Remove", filter.ActivityToRemove },
            { "Activity to Compare", filter.ActivityToCompareTo },

          };

        }
      } catch ( Exception ex ) {
        RaiseException( ex );
      }
      return new Dictionary<string, object>();
    }

    /// <summary>
    /// Not in use
    /// </summary>
    /// <returns></returns>
    public override Task AutoGenerateTitle() {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Retrieve the inner Filter
    /// </summary>
    /// <returns>The Filter, what we really wanted</returns>
    protected override IFilter GetFilter() {
      return Filter;
    }

    /// <summary>
    /// Set the valid activities and the default or existing values of the filter
    /// </summary>
    protected override void SetDefaultValues( Engine.Model.Super.SuperCaseView caseView ) {
      try {
        SetValidActivities( caseView );
        // Any state other than New or Existing leaves the filter's activities untouched.
        switch ( EditorWrapper.SettingsViewState ) {
          case ESettingsViewState.Add:
            Filter.ActivityToRemove = string.Empty;
            Filter.ActivityToCompareTo = string.Empty;
            break;
          case ESettingsViewState.Edit:
            var filter = ( EditorWrapper.ExistingBlock as FilterBlock ).Filter as FilterRemoveActivityIfSameDay;
            // A missing or mismatched existing filter falls back to empty strings, which the
            // validator then rejects.
            Filter.ActivityToCompareTo = filter?.ActivityToCompareTo ?? string.Empty;
            Filter.ActivityToRemove = filter?.ActivityToRemove ?? string.Empty;
            break;
        }
      } catch ( Exception ex ) {
        RaiseException( ex );
      }
    }

    /// <summary>
    /// Set the shown validation errors that is shown to the user on this view
    /// </summary>
    public override void ValidateInputSettings() {
      try {
        ValidationErrorMessages.Clear();
        var result = Validator.Validate( Filter );
        if ( !result.IsValid ) {
          ValidationErrorMessages.AddRange( result.Errors.Select( e => e.ErrorMessage ) );
        }
        // The parent is told the settings are valid only when no error message remains.
        NotifyParent( !ValidationErrorMessages.Any() );
      } catch ( Exception ex ) {
        RaiseException( ex );
      }
    }

    private void SetValidActivities( Engine.Model.Super.SuperCaseView caseView ) {
      ValidActivities = FilterRemoveActivityIfSameDay.GetValidActivities( caseView );
    }

    private async Task HandleOnActivityToRemoveChanged( string args ) {
      try {
        Filter.ActivityToRemove = args;
        // I make this fake change to the table being view, to get it to refresh and allow me to remove the remove activity as an option in the dropdown
        ResetActivityToCompare = true;
        await Task.Delay( 1 );
        await InvokeAsync( StateHasChanged );
        ResetActivityToCompare = false;
        await Task.Delay( 1 );
        await InvokeAsync( StateHasChanged );
      } catch ( Exception ex ) {
        RaiseException( ex );
      }
    }

    private async Task HandleOnActivityToCompareChanged( string args ) {
      try {
        Filter.ActivityToCompareTo = args;
        // I make this fake change to the table being view, to get it to refresh and allow me to remove the compare activity as an option in the dropdown
        ResetActivityToRemove = true;
        await Task.Delay( 1 );
        await InvokeAsync( StateHasChanged );
        ResetActivityToRemove = false;
        await Task.Delay( 1 );
        await InvokeAsync( StateHasChanged );

      } catch ( Exception ex ) {
        RaiseException( ex );
      }
    }

    /// <summary>
    /// Returns a copy, so removing an entry never changes ValidActivities. Matching is exact and
    /// case-sensitive, and every duplicate is removed.
    /// </summary>
    private List<string> GetValidRemoveActivities() {
      var activities = ValidActivities?.ToList();
      if ( !string.IsNullOrEmpty( Filter?.ActivityToCompareTo ) ) {
        activities?.RemoveAll( x => x.Equals( Filter.ActivityToCompareTo ) );
      }
      // A null ValidActivities gives an empty list, so the dropdown always gets a list.
      return activities ?? new List<string>();
    }

    private List<string> GetValidCompareActivities() {
      var activities = ValidActivities?.ToList();
      if ( !string.IsNullOrEmpty( Filter?.ActivityToRemove ) ) {
        activities?.RemoveAll( x => x.Equals( Filter.ActivityToRemove ) );
      }

      return activities ?? new List<string>();
    }

    /// <summary>
    /// Renders the dropdowns for the activity to remove and the activity to compare to
    /// </summary>
    protected override void BuildRenderTree( RenderTreeBuilder builder ) {
      // Sequence numbers 0 to 11 stay fixed, whichever dropdown is hidden, so the renderer can
      // match each frame across renders.
      if ( ValidActivities != null && Filter != null ) {
        if ( !ResetActivityToRemove ) {
          builder.OpenComponent<ValdetorDropdownTextSingle>( 0 );
          builder.AddComponentParameter( 1, "LabelText", "Activity to Remove" );
          builder.AddComponentParameter( 2, "Items", GetValidRemoveActivities() );
          builder.AddComponentParameter( 3, "OnSelectedItemChanged", EventCallback.Factory.Create<string>( this, HandleOnActivityToRemoveChanged ) );
          builder.AddComponentParameter( 4, "SelectedItem", Filter.ActivityToRemove );
          // This keeps the two-way binding in step. The change handler on the line above also
          // triggers the refresh pass.
          builder.AddComponentParameter( 5, "SelectedItemChanged", EventCallback.Factory.Create<string>( this, ( string value ) => { Filter.ActivityToRemove = value; } ) );
          builder.CloseComponent();
        }
        if ( !ResetActivityToCompare ) {
          builder.OpenComponent<ValdetorDropdownTextSingle>( 6 );
          builder.AddComponentParameter( 7, "LabelText", "Activity to Compare" );
          builder.AddComponentParameter( 8, "Items", GetValidCompareActivities() );
          builder.AddComponentParameter( 9, "OnSelectedItemChanged", EventCallback.Factory.Create<string>( this, HandleOnActivityToCompareChanged ) );
          builder.AddComponentParameter( 10, "SelectedItem", Filter.ActivityToCompareTo );
          builder.AddComponentParameter( 11, "SelectedItemChanged", EventCallback.Factory.Create<string>( this, ( string value ) => { Filter.ActivityToCompareTo = value; } ) );
          builder.CloseComponent();
        }
      }
    }
  }
}
