using valdetor.Engine.FilterAndCalculator.Calculators.Unvarified;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.English;

namespace valdetor.Engine.FilterAndCalculator.Filter.Variant
{
  /// <summary>
  /// A filter which has the ability to only include in the CaseView the cases of the top x process variants.  This lets you filter to the X most common variants.
  /// </summary>
  public class FilterTopVariants : IFilter
  {
    /// <summary>
    /// An event to track the progress of the filter.  This event will be fired as the tasks progress so that the proper information can be passed to the GUI of the calling application for the user.
    /// </summary>
    public event FilterProgressChangedEventHandler ProgressEvent;

    /// <summary>
    /// The mode of the filter.  Are we filtering using a variant count or a percent.
    /// </summary>
    public FilterTopVariantsModeEnum? FilterMode { get; set; }
    /// <summary>
    /// A value from 0.0 - 1.0 used to filter by Variant percent or case percent.
    /// </summary>
    public double ThresholdValue { get; set; }
    /// <summary>
    /// This will set the filter to remove the cases of the top X variants.  This lets you remove all the most common variants and only see unusual variants.
    /// </summary>
    public bool RemoveFilter { get; set; }
    /// <summary>
    /// The number of top variants which should be filtered.  This is passed as a parameter between 1 and X depending if you want the 1 most common variant or 20 top variants.
    /// This allows you to filter to only look as the cases which follow the most common X variants and choose a number of cases which should be included and which should be ignored.
    /// </summary>
    public int VariantCount { get; set; }

    /// <summary>
    /// C'tor
    /// </summary>
    public FilterTopVariants()
    {
    }

    /// <summary>
    /// This routine will use the filter settings but will return a English text which describes the filter settings.
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public string ToEnglish( SuperCaseView caseView )
    {
      var removeText = RemoveFilter ? "remove" : "select";
      // In VariantCount mode ThresholdValue holds a count, not a fraction, so this percent text is
      // used only by the two percent modes.
      string thresholdValueText = ModelToEnglishHelper.ShowPercent( ThresholdValue, 1 );

      switch (FilterMode)
      {
        case FilterTopVariantsModeEnum.VariantCount:
          // The cast truncates toward zero, so a threshold of 3.9 is described as top 3, matching
          // the count the filter uses.
          return $"{removeText} cases which follow top {(int)ThresholdValue} process variants";
        case FilterTopVariantsModeEnum.CasePercent:
          return removeText + " " + thresholdValueText + " of cases in from most frequent process variants";
        case FilterTopVariantsModeEnum.VariantPercent:
          return removeText + " " + thresholdValueText + " of most frequent process variants";
      }

      // A null FilterMode produces no description.
      return null;
    }

    /// <summary>
    /// This routine allows you to Validate and/or get a suggested set of settings
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public ValidationAndSuggestionReturn ValidateAndSuggest( SuperCaseView caseView )
    {
      return new ValidationAndSuggestionReturn( ValidationAndSuggestionResultEnum.NotImplemented );
    }

    /// <summary>
    /// The filter function.  This removes the cases which are matching the defined filter type.
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public SuperCaseView Filter( SuperCaseView caseView )
    {
      if (caseView == null)
        throw new ValdetorEngineException( "caseView is null" );

      // The empty-view early return comes before the mode check, so an empty view passes even with
      // no FilterMode set.
      if (caseView.Rows.Count == 0)
        return caseView;

      if (FilterMode == null)
        throw new ValdetorEngineException( "FilterMode == null" );

      SuperCaseRow[] superCaseRows = null;

      // An enum value not handled here leaves superCaseRows null, which the check below turns into
      // an exception.
      switch (FilterMode)
      {
        case FilterTopVariantsModeEnum.VariantCount:
          superCaseRows = FilterUsingVarianCount( caseView );
          break;

        case FilterTopVariantsModeEnum.CasePercent:
          superCaseRows = FilterUsingCasePercent( caseView );
          break;

        case FilterTopVariantsModeEnum.VariantPercent:
          superCaseRows = FilterUsingVariantPercent( caseView );
          break;
      }

      if (superCaseRows == null)
        throw new ValdetorEngineException( "superCaseRows is null" );

      var output = new SuperCaseView( caseView.CaseTable );

      if (RemoveFilter)
      {
        // means we include everything, but exclude the variant
        var except = caseView.Rows.Except( superCaseRows );
        // Except never returns null; the result is distinct by default row equality.
        if (except != null)
          output.Rows.AddRange( except.ToArray() );
      }
      else
        output.Rows.AddRange( superCaseRows );

      return output;
    }

    private SuperCaseRow[] FilterUsingVarianCount( SuperCaseView caseView )
    {
      // In this mode ThresholdValue is the number of variants, truncated; zero or a negative value
      // selects no cases.
      var filterCount = (int)ThresholdValue;

      // Groups are ordered by case count, highest first. OrderByDescending is a stable sort, so
      // variants with equal counts keep the order in which they first appear among the rows, and
      // that order decides which ones fall inside the cutoff.
      var variantGroups = caseView.Rows
        .GroupBy( c => c.Variant )
        .OrderByDescending( grp => grp.Count() )
        .ToArray();

      // Capping at the number of groups keeps the loop from indexing past the end when more
      // variants are requested than exist.
      if (filterCount > variantGroups.Length)
        filterCount = variantGroups.Length;

      var found = new List<SuperCaseRow>();

      for (var i = 0; i < filterCount; i++)
      {
        var variantGrp = variantGroups[i];
        found.AddRange( variantGrp.ToArray() );
      }

      return found.ToArray();
    }

    private SuperCaseRow[] FilterUsingCasePercent( SuperCaseView caseView )
    {
      var variantGroups = caseView.Rows
        .GroupBy( c => c.Variant )
        .OrderByDescending( grp => grp.Count() )
        .ToArray();

      // This is a double and is not rounded. For example, 10 cases at 0.25 gives 2.5, so whole
      // variants are added until at least 3 cases are collected.
      var targetCaseCount = caseView.Rows.Count * ThresholdValue;

      var found = new List<SuperCaseRow>();

      foreach (var variantGrp in variantGroups)
      {
        found.AddRange( variantGrp.ToArray() );
        // Checking after each whole group means the last variant added can push the total past the
        // target; a variant is never split. With a threshold of 0 the first variant is still
        // taken.
        if ( found.Count >= targetCaseCount )
          return found.ToArray();
      }

      return found.ToArray();
    }

    private SuperCaseRow[] FilterUsingVariantPercent( SuperCaseView caseView )
    {
      var variantGroups = caseView.Rows
        .GroupBy( c => c.Variant )
        .OrderByDescending( grp => grp.Count() )
        .ToArray();

      // Adding 0.5 before truncating rounds to the nearest whole number for non-negative inputs.
      // For example, 7 variants at 0.3 gives 2.1 + 0.5, which becomes 2, and 7 at 0.5 gives 3.5 +
      // 0.5, which becomes 4.
      var filterCount = (int)( 0.5 + variantGroups.Length * ThresholdValue );

      if (filterCount > variantGroups.Length)
        filterCount = variantGroups.Length;

      var found = new List<SuperCaseRow>();

      for (var i = 0; i < filterCount; i++)
      {
        var variantGrp = variantGroups[i];
        found.AddRange( variantGrp.ToArray() );
      }

      return found.ToArray();
    }

    /// <summary>
    /// This function returns the number of unique variants in the current CaseView.  This does not consider any filters which are in place.
    /// </summary>
    /// <param name="caseView">The CaseView which will be counted.</param>
    /// <returns>The number of unique variants</returns>
    public static int GetVariantCount( SuperCaseView caseView )
    {
      var calculator = new Calculator_CaseFrequencyByVariant();
      var results = calculator.Calculate( caseView );
      // Count() here is the LINQ count over the calculator's result sequence.
      return results.Count();
    }

    /// <summary>
    /// This routine allows you to save the setting of the filter to a string so you can save the settings to a file and later restore the setting using the LoadSettingFromString command.
    /// </summary>
    /// <returns></returns>
    public string SaveSettingsToString()
    {
      return ValdetorJson.SerializeObject( this );
    }

    /// <summary>
    /// Load back the settings from a string.  This lets you save and restore your filter settings to and from a file.
    /// </summary>
    /// <param name="text"></param>
    public void LoadSettingsFromText( string text )
    {
      var data = JsonConvert.DeserializeObject<FilterTopVariants>( text );
      if (data != null)
      {
        // When the text has no FilterMode, its VariantCount is moved into ThresholdValue under
        // VariantCount mode, because the filter reads the count only from ThresholdValue.
        if (!data.FilterMode.HasValue)
        {
          FilterMode = FilterTopVariantsModeEnum.VariantCount;
          ThresholdValue = (double)data.VariantCount;
        }
        else
        {
          FilterMode = data.FilterMode;
          ThresholdValue = data.ThresholdValue;
        }
        RemoveFilter = data.RemoveFilter;
      }
    }

    /// <summary>
    /// This function can be used to safely fire the Filters ProgressEvent.  This will allow the update to the progress bar to be in a fail-safe condition.
    /// </summary>
    /// <param name="percent">The percent to received to update the progress of the filter event.</param>
    public void SafelyFireProgressEvent( int percent )
    {
      try
      {
        // Values above 100 are capped; handler exceptions are logged and never rethrown to the
        // caller.
        if (percent > 100)
          percent = 100;

        ProgressEvent?.Invoke( this, percent );
      }
      catch (Exception ex)
      {
        Log.Error( ex, ex.Message ?? "" );
      }
    }
  }
}
