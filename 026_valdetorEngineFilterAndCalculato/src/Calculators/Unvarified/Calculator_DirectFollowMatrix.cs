using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified;

/// <summary>
/// Builds an activity-by-activity matrix. Each cell collects the event pairs where the column
/// activity comes directly after the row activity within one case.
/// </summary>
public class Calculator_DirectFollowMatrix: CalculatorBase, ICalculator<DirectFollowMatrix>
{
    /// <summary>
    /// Notifies the client the percentage that the analysis has completed.  The percent value is between 0 and 100.
    /// </summary>
    public event CalculateProgressChangedEventHandler? ProgressEvent;

    /// <summary>
    /// Check to see if we can generate a valid output file.
    /// This work will vary greatly depending on the type of calculator.  Some calculators have rules about the current state
    /// the SuperLog must be in.  If these rules are not met, an error will be returned.
    /// </summary>
    /// <returns>Result of the validation including error messages if the calculator found a problem.</returns>
    public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
    {
        return new CalculatorResult(BlockResultTypeEnum.Success);

    }

    public string? ToEnglish(SuperCaseView caseView)
    {
        return null;
    }

    public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
    {
        return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
    }

    public DirectFollowMatrix Calculate(SuperCaseView caseView)
    {
        var ret = new DirectFollowMatrix(caseView.CaseTable.Log);

        var list = new List<DirectFollowPair>();

        foreach (var trace in caseView.Rows)
        {
            SuperEventRow[] rows = trace.GetEventArray();

            // Cases with zero or one event produce no pairs.
            if (trace.EventCount > 1)
            {
                // Each adjacent pair is recorded once. A case with events A, B, A gives the pairs
                // A→B and B→A.
                for (int i = 1; i < trace.EventCount; i++)
                {
                    int fromIndex = ret.ActivityNameToArrayIndex(rows[i - 1].Activity);
                    int toIndex = ret.ActivityNameToArrayIndex(rows[i].Activity);
                    var pair = new DirectFollowPair(rows[i - 1], rows[i], fromIndex, toIndex);
                    list.Add(pair);
                    ret.GetMatrixItem(fromIndex, toIndex).FollowPairsList.Add(pair);
                }
            }
        }
        // Values are computed for every cell only after all pairs are added. Cell indices here are
        // assumed to line up with the indices from ActivityNameToArrayIndex.
        var activities = caseView.GetAllActivities(false);
        for (int i = 0; i < activities.Length; i++)
        {
            for (int t = 0; t < activities.Length; t++)
            {
                ret.GetMatrixItem(i, t).CalculateValues();
            }
        }

        try
        {
            // A progress subscriber failure is logged and the matrix is still returned.
            this.ProgressEvent?.Invoke(100);
        }
        catch (System.Exception error)
        {
            Log.Error(error, error.Message ?? "");
        }

        return ret;
    }


    #region Saving On Disk

    /// <summary>
    /// Serializes the calculator settings to JSON.
    /// </summary>
    /// <returns></returns>
    /// <summary>
    /// Reads back the settings that SaveSettingsToString wrote.
    /// </summary>
    public void LoadSettingsFromText(string text)
    {
        Newtonsoft.Json.JsonConvert.PopulateObject(text, this);
    }

    public string SaveSettingsToString()
    {
        return ValdetorJson.SerializeObject(this);
    }

    #endregion

}
