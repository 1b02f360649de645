/*
 * Backs the editor for a past-months filter by keeping a working FilterPastMonths and a validator
 * for it. On initialization it lists the allowed time filter types and seeds the working filter,
 * either with defaults when adding or by copying the fields of the block being edited. Validation
 * stores error messages on failure and reports the outcome to the parent, and GetFilter returns
 * that same working instance. GetParameters stands apart and turns an existing past-months filter
 * block into labelled display values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;

namespace valdetor.FilterViews.Event.PastMonths
{
  public partial class FilterPastMonthsEditor : ValdetorFilterEditorBase
  {
    public FilterPastMonths Filter { get; set; }

    public FilterPastMonthsValidator FilterValidator { get; set; }

    public List<ETimeFilterType> ValidTimeFilterTypes { get; private set; }

    protected override void OnInitialized()
    {
      try
      {
        // Setup errors are handed to RaiseException instead of leaving the lifecycle method. This
        // includes a null filter when the edited block holds another filter type.
        SetDefaultValues( EditorWrapper.CaseView );
      }
      catch ( Exception ex )
      {
        RaiseException( ex );
      }
    }

    public override Task AutoGenerateTitle()
    {
      // No title is generated for this filter, so an already completed task is returned.
      return Task.CompletedTask;
    }

    public override Dictionary<string, object> GetParameters( BaseBlock block )
    {
      // Any block that is not a filter block holding a past-months filter falls through to an
      // empty dictionary.
      if ( block is FilterBlock filterBlock && filterBlock.Filter is FilterPastMonths filterPast )
        return new Dictionary<string, object>
        {
          { "Last Months", filterPast.NumberOfMonths },
          { "Type", filterPast.FilterType.GetEnumName() },
          { "Only Completed Months", filterPast.OnlyCompletedMonths }
        };

      return new Dictionary<string, object>();
    }

    protected override void SetDefaultValues( SuperCaseView caseView )
    {
      Filter = new FilterPastMonths();
      FilterValidator = new FilterPastMonthsValidator();
      // The choices start as every ETimeFilterType value, in the order the enum declares them.
      ValidTimeFilterTypes = Enum.GetValues<ETimeFilterType>().ToList();
      // The types the past-months range cannot apply (FilterDateRange throws on them) are
      // removed from the choices.
      ValidTimeFilterTypes.RemoveAll( x => x == ETimeFilterType.Attribute || x == ETimeFilterType.Events );

      switch ( EditorWrapper.SettingsViewState )
      {
        // When adding, the defaults are the last 12 months with the Contained type, and the
        // current month counts even if it is not finished.
        case ESettingsViewState.Add:
          Filter.FilterType = ETimeFilterType.Contained;
          Filter.NumberOfMonths = 12;
          Filter.OnlyCompletedMonths = false;
          break;

        case ESettingsViewState.Edit:
          // The values are copied into the fresh Filter, so the editor changes a separate object
          // rather than the block's filter. If the block holds another filter type, the `as` cast
          // gives null and the next line throws.
          var filterPast = ( ( FilterBlock ) EditorWrapper.ExistingBlock ).Filter as FilterPastMonths;
          Filter.FilterType = filterPast.FilterType;
          Filter.NumberOfMonths = filterPast.NumberOfMonths;
          Filter.OnlyCompletedMonths = filterPast.OnlyCompletedMonths;
          break;
      }
    }

    public override void ValidateInputSettings()
    {
      try
      {
        var validationResult = FilterValidator.Validate( Filter );

        if ( !validationResult.IsValid )
          ValidationErrorMessages = ( validationResult.Errors.Select( ( failure ) => failure.ErrorMessage ) ).ToList();

        // The parent is notified in both cases, with true only when every rule passed.
        NotifyParent( validationResult.IsValid );
      }
      catch ( Exception ex )
      {
        RaiseException( ex );
      }
    }

    protected override IFilter GetFilter()
    {
      return Filter;
    }
  }
}
