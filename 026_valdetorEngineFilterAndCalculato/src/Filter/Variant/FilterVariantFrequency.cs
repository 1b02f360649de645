using valdetor.Engine.FilterAndCalculator.Calculators.Unvarified;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Variant
{
  /// <summary>
  /// A Filter which can be used to filter the variants based on their case frequency.   This also includes a percent value so that the filter is independent of the number of cases in the CaseView.
  /// </summary>
  public class FilterVariantFrequency : IFilter
  {
    /// <summary>
    /// The minimum percent of cases which need to be part of the variant in order to not be filtered out.
    /// </summary>
    public double MinimumPercent { get; set; }
    /// <summary>
    /// The maximum percent of cases which need to be part of the variant in order to not be filtered out.
    /// </summary>
    public double MaximumPercent { get; set; }

    /// <summary>
    /// An event to track the progress of the filter.  This event will be fired as the tasks progress so that the proper information can be passed to the GUI of the calling application for the user.
    /// </summary>
    public event FilterProgressChangedEventHandler ProgressEvent;

    /// <summary>
    /// This routine will use the filter settings but will return a English text which describes the filter settings.
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public string ToEnglish( SuperCaseView caseView )
    {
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
    /// The filter function.  This removes the cases of the variants whose case frequency is outside of the defined range.
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public SuperCaseView Filter( SuperCaseView caseView )
    {
      // Both bounds are fractions of the case count and must satisfy 0 <= MinimumPercent <=
      // MaximumPercent <= 1. The second test of each check repeats the first check's ordering
      // test, so either exception can report an inverted range.
      if (MinimumPercent < 0 || MinimumPercent > MaximumPercent)
        throw new ValdetorEngineException( "MinimumPercent < 0 || MinimumPercent > MaximumPercent" );
      if (MaximumPercent > 1 || MaximumPercent < MinimumPercent)
        throw new ValdetorEngineException( "MaximumPercent > 1 || MaximumPercent < MinimumPercent" );

      // Both bounds are truncated to whole counts and both are inclusive. For example, 10 cases
      // with a range of 0.15 to 0.35 gives counts 1 to 3. caseView is used without a null check.
      var minCount = (int)( MinimumPercent * caseView.Rows.Count );
      var maxCount = (int)( MaximumPercent * caseView.Rows.Count );

      var variants = caseView.Rows
        .GroupBy( c => c.Variant )
        .Select( grp => new
        {
          grp,
          grpCount = grp.Count()
        } )
        .Where( a => a.grpCount >= minCount && a.grpCount <= maxCount )
        .Select( a => a.grp )
        .ToArray();

      var retained = new List<SuperCaseRow>();
      foreach (var variant in variants)
      {
        // Cases are grouped by variant, so the output is ordered variant by variant rather than in
        // the original row order.
        retained.AddRange( variant.ToArray() );
      }

      var output = new SuperCaseView( caseView.CaseTable, retained );
      // Progress is reported only once, at completion, and unlike the other filters a handler
      // exception here reaches the caller.
      if (ProgressEvent != null)
        ProgressEvent( this, 100 );
      return output;
    }

    /// <summary>
    /// Load back the settings from a string.  This lets you save and restore your filter settings to and from a file.
    /// </summary>
    /// <param name="text"></param>
    public void LoadSettingsFromText( string text )
    {
      // Only the two bounds are taken from the text. A null result leaves the current bounds in
      // place.
      var data = JsonConvert.DeserializeObject<FilterVariantFrequency>( text );
      if (data != null)
      {
        MinimumPercent = data.MinimumPercent;
        MaximumPercent = data.MaximumPercent;
      }
    }

    /// <summary>
    /// This routine allows you to save the setting of the filter to a string so you can save the settings to a file and later restore the setting using the LoadSettingFromString command.
    /// </summary>
    /// <returns></returns>
    public string SaveSettingsToString()
    {
      return ValdetorJson.SerializeObject( this );
    }
  }
}
