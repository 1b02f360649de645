/*
 * Backs an editor where the user picks an event column of the case view and then picks values of
 * that column. Choosing a column clears the chosen values and reloads the value list from
 * FilterStartsWith.GetValidEventValues. Each row becomes an ActivityInfo with case count, case
 * percent and, where the log's activity list has that name, its colour. Values already in the
 * filter are preselected, and changing the selection writes the names back into ColumnValues.
 * OnInitialized must create the collections before SetDefaultValues runs, because edit mode fills
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;
using valdetor.Super.Components.Checklist;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;

namespace valdetor.FilterViews.Event.StartsWith
{
  public partial class FilterStartsWithEditor : ValdetorFilterEditorBase
  {
    /// <summary>
    /// Filled in SetDefaultValues from FilterStartsWith.GetValidEventColumns for both add and edit.
    /// </summary>
    public List<string> AllEventColumns { get; set; }

    public FilterStartsWith Filter { get; set; }

    public FilterStartsWithValidator FilterValidator { get; set; }

    private List<ActivityInfo> Activities { get; set; }

    private HashSet<ActivityInfo> SelectedActivities { get; set; }

    private bool IsActivityNameSelected { get; set; }

    protected override void OnInitialized()
    {
      try
      {
        // These objects are created before SetDefaultValues, whose edit path clears and fills
        // Activities and SelectedActivities.
        Filter = new FilterStartsWith();
        FilterValidator = new FilterStartsWithValidator();
        Activities = new List<ActivityInfo>();
        SelectedActivities = new HashSet<ActivityInfo>();

        SetDefaultValues( EditorWrapper.CaseView );
      }
      catch ( Exception ex )
      {
        RaiseException( ex );
      }
    }

    public override Task AutoGenerateTitle()
    {
      return Task.CompletedTask;
    }

    public override Dictionary<string, object> GetParameters( BaseBlock block )
    {
      // The single entry uses the column name as its key and the values joined with ", " as its
      // value, so X and Y give "X, Y".
      if ( block is FilterBlock filterBlock && filterBlock.Filter is FilterStartsWith filter )
        return new Dictionary<string, object>
        {
          { filter.ColumnName, string.Join( ", ", filter.ColumnValues ) }
        };

      return new Dictionary<string, object>();
    }

    private void EventColumnChanged( string e )
    {
      try
      {
        Filter.ColumnName = e;
        // The old values belong to the previous column, so they are dropped, and the validator
        // fails until new ones are picked.
        Filter.ColumnValues = null;
        IsActivityNameSelected = Filter.ColumnName != "ActivityName";

        SetValidActivityValues( EditorWrapper.CaseView );
        StateHasChanged();
      }
      catch ( System.Exception ex )
      {
        RaiseException( ex );
      }
    }

    private void SetValidActivityValues( SuperCaseView caseView )
    {
      // Both lists are cleared first so a reload replaces the choices instead of appending to
      // them.
      SelectedActivities.Clear();
      Activities.Clear();
      var data = FilterStartsWith.GetValidEventValues( EditorWrapper.CaseView, Filter.ColumnName );

      // GetStats returns null when there is no data table, and then both lists stay empty.
      var itemList = GetStats( data, caseView.Log.ActivityInfoList );
      if ( itemList != null )
      {
        foreach ( var activity in itemList )
        {
          // Only values saved in the filter are preselected, and the list shows every row either
          // way.
          if ( Filter.ColumnValues != null && Filter.ColumnValues.Contains( activity.Name ) && !SelectedActivities.Contains( activity ) )
            SelectedActivities.Add( activity );

          Activities.Add( activity );
        }
      }
    }

    private List<ActivityInfo> GetStats( System.Data.DataTable data, SuperActivityInfoList activityInfos )
    {
      if ( data == null )
        return null;

      List<SuperActivityInfo> superActivityInfos = activityInfos?.GetList();
      List<ActivityInfo> activityInfoList = new List<ActivityInfo>();

      // Each row must hold the name as a string in column 0, the case count as a long in column 1
      // and a fraction as a double in column 2. Field<T> throws on another type, and a fraction of
      // 0.25 becomes 25.
      foreach ( System.Data.DataRow row in data.Rows )
      {
        var stat = new ActivityInfo
        {
          Name = row.Field<string>( 0 ),
          CaseCount = row.Field<long>( 1 ),
          CasePercent = row.Field<double>( 2 ) * 100
        };

        if ( activityInfos != null )
        {
          // The first activity with the exact same name supplies the colour, and without a match
          // HexColor keeps its default.
          var info = superActivityInfos.FirstOrDefault( ( a ) => a.ActivityName != null && a.ActivityName.Equals( stat.Name ) );
          if ( info != null )
            stat.HexColor = info.Color;
        }

        activityInfoList.Add( stat );
      }
      return activityInfoList;
    }

    protected override void SetDefaultValues( SuperCaseView caseView )
    {
      AllEventColumns = FilterStartsWith.GetValidEventColumns( EditorWrapper.CaseView ).ToList();

      switch ( EditorWrapper.SettingsViewState )
      {
        case ESettingsViewState.Add:
          // Adding starts with no column, so the NotEmpty rule fails until one is chosen.
          Filter.ColumnName = "";
          break;

        case ESettingsViewState.Edit:
          var filter = ( ( FilterBlock ) EditorWrapper.ExistingBlock ).Filter as FilterStartsWith;
          Filter.ColumnName = filter.ColumnName;
          Filter.ColumnValues = filter.ColumnValues;
          Filter.RemoveFilter = filter.RemoveFilter;

          // Edit mode loads the values of the saved column so the saved selection can be shown as
          // checked.
          SetValidActivityValues( EditorWrapper.CaseView );
          StateHasChanged();
          break;
      }
    }

    protected override IFilter GetFilter()
    {
      return Filter;
    }

    public override void ValidateInputSettings()
    {
      try
      {
        var validationResult = FilterValidator.Validate( Filter );

        if ( !validationResult.IsValid )
          ValidationErrorMessages = ( validationResult.Errors.Select( ( failure ) => failure.ErrorMessage ) ).ToList();

        NotifyParent( validationResult.IsValid );
      }
      catch ( Exception ex )
      {
        RaiseException( ex );
      }
    }

    private void HandleOnSelectedActivitiesChanged( IEnumerable<ActivityInfo> args )
    {
      try
      {
        // A null argument is ignored and keeps both the previous names and the previous selection.
        if ( args != null )
        {
          // The names go into a new array and the set is rebuilt from the arguments, so both
          // always mirror the latest selection.
          Filter.ColumnValues = args.Select( ( a ) => a.Name ).ToArray();
          SelectedActivities = new HashSet<ActivityInfo>( args );
        }
      }
      catch ( Exception ex )
      {
        RaiseException( ex );
      }
    }
  }
}
