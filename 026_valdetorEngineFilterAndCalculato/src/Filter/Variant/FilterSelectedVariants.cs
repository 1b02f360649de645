using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Variant
{
  /// <summary>
  /// A filter which has the ability to only include in the CaseView the cases of the variants which are selected.
  /// </summary>
  public class FilterSelectedVariants : IFilter
  {
    /// <summary>
    /// An event to track the progress of the filter.  This event will be fired as the tasks progress so that the proper information can be passed to the GUI of the calling application for the user.
    /// </summary>
    public event FilterProgressChangedEventHandler ProgressEvent;
    /// <summary>
    /// This is the variant names which have been selected to be included or removed from the CaseView, depending on the value in the RemoveFilter property.
    /// </summary>
    public string[] VariantNames { get; set; }
    /// <summary>
    /// This will set the filter to remove the cases of the selected variants.
    /// </summary>
    public bool RemoveFilter { get; set; }

    /// <summary>
    /// C'tor
    /// </summary>
    public FilterSelectedVariants()
    {
    }

    /// <summary>
    /// This routine will use the filter settings but will return a English text which describes the filter settings.
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public string ToEnglish( SuperCaseView caseView )
    {
      string variantList = null;
      if (VariantNames != null && VariantNames.Any())
      {
        // Aggregate with no seed wraps each step's running result again, so three names a, b, c
        // come out as "((a), (b)), (c)"; a single name is returned as it stands, with no brackets.
        variantList = VariantNames.Aggregate((s1, s2) =>
          $"({s1}), ({s2})"
          );
      }

      // When no variants are selected the list stays null and string concatenation treats it as
      // empty, so the text ends after the colon.
      return
         ( RemoveFilter ? "remove" : "select") + " selected variants: " + variantList;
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
    /// This will keep (or remove, depending on RemoveFilter) the cases of the CaseView whose variant is one of the selected variants.
    /// </summary>
    /// <param name="caseView">The CaseView which should be filted.</param>
    /// <returns></returns>
    public SuperCaseView Filter(SuperCaseView caseView)
    {
      if (caseView == null)
        throw new ValdetorEngineException("CaseView is null");

      // An empty view is returned as the same instance, and this check runs before the selection
      // check, so an empty view never throws for a missing selection.
      if (caseView.Rows.Count == 0)
        return caseView;

      if ( VariantNames == null || VariantNames.Length == 0)
        throw new ValdetorEngineException("No variants selected");

      // This is a left join on the variant name followed by keeping only rows with a match, so
      // each case is kept once per matching entry in VariantNames. A name listed twice therefore
      // adds its cases twice when selecting.
      var filteredCases = caseView.Rows
        .GroupJoin(
          VariantNames,
          c => c.Variant,
          variant => variant,
          ( c, vGroup ) => new
          {
            c,
            vGroup
          } )
        .SelectMany(
          a => a.vGroup.DefaultIfEmpty(),
          ( a, variantLeft ) => new
          {
            a,
            variantLeft
          } )
        .Where( a => a.variantLeft != null )
        .Select( a => a.a.c )
        .ToArray();

      var output = new SuperCaseView( caseView.CaseTable );

      if (RemoveFilter)
      {
        // Except compares rows with the default equality comparer and returns distinct rows, so
        // duplicates from the join do not carry over into the removal result.
        output.Rows.AddRange( caseView.Rows.Except( filteredCases ).ToArray() );
      }
      else
      { 
        output.Rows.AddRange( filteredCases );
      }
      return output;
    }

    /// <summary>
    /// Returns an array of all the distinct variants
    /// </summary>
    /// <param name="caseView"></param>
    /// <returns></returns>
    public static string[] GetAllVariants( SuperCaseView caseView )
    {
      // No null check on caseView, so a null view throws here rather than with an engine
      // exception.
      if (caseView.Rows.Count == 0)
        return new string[0];

      return caseView.Rows.Select( c => c.Variant ).Distinct().ToArray();
    }

    /// <summary>
    /// This function will return the information of all variants in the CaseView, to be used to select the variants which should be filtered.
    /// </summary>
    /// <param name="caseView"></param>
    public static VariantInfo[] GetAllVariantInfos(SuperCaseView caseView)
    {
      if (caseView.Rows.Count == 0)
        return new VariantInfo[0];

      var calculator = new CalculatorCaseFrequencyByVariant();
      var variants = calculator.Calculate( caseView );

      // Falls back to an empty array when the calculator returns no result or no variant list, so
      // callers never receive null.
      return variants?.Variants ?? new VariantInfo[0];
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
    public void LoadSettingsFromText(string text)
    {
      // Only the two settings are copied onto this instance. If the text deserializes to null, the
      // current settings stay unchanged.
      var data = JsonConvert.DeserializeObject<FilterSelectedVariants>(text);
      if (data != null)
      {
        VariantNames = data.VariantNames;
        RemoveFilter = data.RemoveFilter;
      }
    }

    public void SafelyFireProgressEvent( int percent )
    {
      try
      {
        // Values above 100 are capped at 100 before firing; values below zero pass through.
        if (percent > 100)
          percent = 100;

        // Exceptions thrown by handlers are logged and swallowed, so a failing progress listener
        // cannot abort the filter.
        ProgressEvent?.Invoke( this, percent );
      }
      catch (Exception ex)
      {
        Log.Error( ex, ex.Message ?? "" );
      }
    }
  }

}
