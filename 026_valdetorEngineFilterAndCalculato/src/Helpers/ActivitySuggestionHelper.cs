/*
 * Maps an activity value to a known activity. An exact name match succeeds with no change.
 * Otherwise every activity's name, and its display name when that differs, is scored by fuzzy
 * matching, and the lowest score wins. A winning score within the threshold yields the matched
 * activity and a change message; any other score yields InvalidSettings with an error message.
 */
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;


namespace valdetor.Engine.FilterAndCalculator.Helpers
{
    public record ActivitySuggestionResult
    {
        /// <summary>
        /// True only for UnknowResult or InvalidSettings, so a Success result never reports an
        /// error.
        /// </summary>
        public bool HasError => Result == ValidationAndSuggestionResultEnum.UnknowResult || Result == ValidationAndSuggestionResultEnum.InvalidSettings;

        public bool ValueWasChanged { get; set; }

        public ValidationAndSuggestionResultEnum Result { get; set; }

        public SuperActivityInfo ActivityInfo { get; set; }

        public string SuggestionText { get; set; }

        public string ErrorMessage { get; set; }

        
    }


    public static class ActivitySuggestionHelper
    {
        /// <summary>
        /// IsGoodScore accepts scores at or below this value, so a best score of exactly 0.75 still
        /// counts as a match.
        /// </summary>
        private const float ThresholdScore = 0.75f; // Lower score equals a better match


        public static ActivitySuggestionResult GetBestActivity(SuperActivityInfo[] allActivityInfos, string activityValue, string variableDescription)
        {
            // A null value returns InvalidSettings with no ErrorMessage and no suggestion.
            if (activityValue == null)
                return new ActivitySuggestionResult
                {
                    Result = ValidationAndSuggestionResultEnum.InvalidSettings,
                    ValueWasChanged = false
                };


            var result = new ActivitySuggestionResult
            {
                Result = ValidationAndSuggestionResultEnum.Success,
                ValueWasChanged = false,
                ActivityInfo = null,
                SuggestionText = null,
                ErrorMessage = null
            };

            // The exact match uses string ==, which is ordinal and case-sensitive. The returned
            // result leaves ActivityInfo null even though a match exists.
            if (allActivityInfos.Any(a => a.ActivityName == activityValue))
            {
                return new ActivitySuggestionResult
                {
                    Result = ValidationAndSuggestionResultEnum.Success,
                    ValueWasChanged = false
                };
            }

            // Starting at MaxValue lets the first scored name win. If the array is empty or no
            // activity has a name, the score stays at MaxValue, fails the threshold, and the error
            // branch runs.
            var bestScore = double.MaxValue;
            foreach (var activityInfo in allActivityInfos)
            {
                if (activityInfo.ActivityName != null)
                {
                    var score = StringHelper.CalculateFuzzyMatchScore(activityValue, activityInfo.ActivityName);
                    // Strict less-than means that on a tie the activity scored earlier keeps the
                    // win.
                    if (score < bestScore)
                    {
                        bestScore = score;
                        result.ActivityInfo = activityInfo;
                    }

                    // The display name is scored only when it differs from ActivityName, so the
                    // same string is never scored twice for one activity.
                    if (activityInfo.DisplayName != null && activityInfo.ActivityName != activityInfo.DisplayName)
                    {
                        var displayScore = StringHelper.CalculateFuzzyMatchScore(activityValue, activityInfo.DisplayName);

                        if (displayScore < bestScore)
                        {
                            bestScore = displayScore;
                            result.ActivityInfo = activityInfo;
                        }
                    }            
                }
            }

            if (IsGoodScore(bestScore))
            {
                result.Result = ValidationAndSuggestionResultEnum.Success;
                result.ValueWasChanged = true;
                // The suggestion text uses DisplayName, so a match whose DisplayName is null is
                // reported as changed but carries no SuggestionText.
                if (result.ActivityInfo?.DisplayName != null)
                {
                    result.SuggestionText = $"The {variableDescription} was changed from {activityValue} to {result.ActivityInfo.DisplayName}";
                }
            }
            else
            {
                result.Result = ValidationAndSuggestionResultEnum.InvalidSettings;
                result.ErrorMessage = $"Could not find a valid {variableDescription} that is similar to '{activityValue}'";
            }

            return result;
        }

        static bool IsGoodScore(double score)
        {
            return score <= ThresholdScore;
        }
    }
}
