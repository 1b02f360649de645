using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment.AutoML
{
    /// <summary>
    /// Provides recommendations on which activities are suitable prediction targets.
    /// Applies business rules to suggest activities with good prediction potential.
    /// </summary>
    public static class ActivityAdvisor
    {
        // Occurrence rate thresholds
        private const double HighlyRecommendedMin = 40.0;
        /// <summary>
        /// Rates from 40 to 60 inclusive are the only ones that can reach HighlyRecommended, and
        /// then only with no penalty.
        /// </summary>
        private const double HighlyRecommendedMax = 60.0;
        private const double RecommendedMin = 30.0;
        /// <summary>
        /// Rates from 30 to 70 inclusive can reach Recommended while penalties stay at 15 or less,
        /// so a skewed activity at 35% still qualifies.
        /// </summary>
        private const double RecommendedMax = 70.0;
        private const double AcceptableMin = 20.0;
        /// <summary>
        /// Anything below 20 or above 80 is rejected outright, before the case counts or temporal
        /// bias are looked at.
        /// </summary>
        private const double AcceptableMax = 80.0;

        // Minimum case counts for reliable training
        private const int MinPositiveCasesRequired = 30;
        /// <summary>
        /// Checked after the rate limits, so an activity at 50% of only 40 cases still fails on 20
        /// positive cases.
        /// </summary>
        private const int MinNegativeCasesRequired = 10;

        /// <summary>
        /// Gets recommendations for all activities in the dataset.
        /// </summary>
        /// <param name="log">The super log to analyze.</param>
        /// <param name="analysis">Optional pre-computed analysis.</param>
        /// <returns>List of recommendations sorted by suitability.</returns>
        public static List<ActivityRecommendation> GetAllRecommendations(
            SuperLog log,
            DatasetAnalysisResult analysis = null)
        {
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            // A supplied analysis is used as is and is not checked against the log, so the two
            // must describe the same data.
            analysis = analysis ?? DatasetAnalyzer.Analyze(log);

            var recommendations = new List<ActivityRecommendation>();

            // Every activity gets an entry, including rejected ones, so the list size always
            // equals the number of analysed activities.
            foreach (var activity in analysis.Activities)
            {
                var recommendation = CreateRecommendation(activity, analysis);
                recommendations.Add(recommendation);
            }

            // Sort by level (HighlyRecommended first) then by occurrence rate proximity to 50%
            return recommendations
                .OrderBy(r => (int)r.Level)
                .ThenBy(r => Math.Abs(50.0 - r.OccurrencePercentage))
                .ToList();
        }

        /// <summary>
        /// Validates a specific target activity and provides feedback.
        /// </summary>
        /// <param name="log">The super log to analyze.</param>
        /// <param name="targetActivity">The proposed target activity name.</param>
        /// <param name="analysis">Optional pre-computed analysis.</param>
        /// <returns>Recommendation for the target activity.</returns>
        public static ActivityRecommendation ValidateTarget(
            SuperLog log,
            string targetActivity,
            DatasetAnalysisResult analysis = null)
        {
            if (log == null)
                throw new ArgumentNullException(nameof(log));
            ArgumentException.ThrowIfNullOrEmpty(targetActivity, nameof(targetActivity));

            analysis = analysis ?? DatasetAnalyzer.Analyze(log);

            // Matching ignores case, and the first match wins if two activity names differ only by
            // case.
            var activity = analysis.Activities.FirstOrDefault(a =>
                string.Equals(a.ActivityName, targetActivity, StringComparison.OrdinalIgnoreCase));

            // An unknown name yields Invalid rather than throwing, so callers must check Level.
            if (activity == null)
            {
                return new ActivityRecommendation
                {
                    ActivityName = targetActivity,
                    Level = RecommendationLevel.Invalid,
                    Reason = $"Activity '{targetActivity}' not found in the dataset",
                    Question = null
                };
            }

            return CreateRecommendation(activity, analysis);
        }

        /// <summary>
        /// Gets the top recommended activities.
        /// </summary>
        /// <param name="log">The super log to analyze.</param>
        /// <param name="count">Number of top recommendations to return.</param>
        /// <param name="analysis">Optional pre-computed analysis.</param>
        /// <returns>Top recommended activities.</returns>
        public static List<ActivityRecommendation> GetTopRecommendations(
            SuperLog log,
            int count = 5,
            DatasetAnalysisResult analysis = null)
        {
            // Take runs after the sort, so this returns the best-ranked usable activities; a count
            // of zero or less gives an empty list.
            return GetAllRecommendations(log, analysis)
                .Where(r => r.Level != RecommendationLevel.Invalid && r.Level != RecommendationLevel.NotRecommended)
                .Take(count)
                .ToList();
        }

        /// <summary>
        /// Creates a recommendation for a specific activity.
        /// </summary>
        private static ActivityRecommendation CreateRecommendation(
            ActivityStats stats,
            DatasetAnalysisResult analysis)
        {
            var recommendation = new ActivityRecommendation
            {
                ActivityName = stats.ActivityName,
                OccurrencePercentage = stats.OccurrencePercentage,
                CasesWithActivity = stats.CasesWithActivity,
                CasesWithoutActivity = stats.CasesWithoutActivity,
                AverageTimeToActivity = stats.AverageTimeToActivity,
                IsOutcomeActivity = stats.IsLikelyOutcome,
                TemporalBias = stats.TemporalBias
            };

            // Generate the prediction question
            recommendation.Question = new PredictionQuestion
            {
                WillOccurQuestion = $"Will '{stats.ActivityName}' occur in this case?",
                WhenOccurQuestion = $"When will '{stats.ActivityName}' occur?"
            };

            // Determine recommendation level and reason
            var (level, reasons) = DetermineRecommendationLevel(stats, analysis);
            recommendation.Level = level;
            recommendation.Reason = string.Join(" ", reasons);

            return recommendation;
        }

        /// <summary>
        /// Determines the recommendation level based on statistics.
        /// </summary>
        private static (RecommendationLevel Level, List<string> Reasons) DetermineRecommendationLevel(
            ActivityStats stats,
            DatasetAnalysisResult analysis)
        {
            var reasons = new List<string>();
            // Penalties add up as temporal bias (30 or 15) plus 20 outside 30 to 70; for example,
            // a skewed activity at 25% scores 35 and ends as NotRecommended.
            var penalties = 0;

            // Check occurrence rate (most important factor)
            var occurrenceRate = stats.OccurrencePercentage;

            // The rate checks run before the count checks so that the reason names the rate
            // problem first when both apply.
            if (occurrenceRate < AcceptableMin)
            {
                reasons.Add($"Very rare ({occurrenceRate:F1}% occurrence) - insufficient positive cases for training.");
                return (RecommendationLevel.NotRecommended, reasons);
            }

            if (occurrenceRate > AcceptableMax)
            {
                reasons.Add($"Very common ({occurrenceRate:F1}% occurrence) - insufficient negative cases for training.");
                return (RecommendationLevel.NotRecommended, reasons);
            }

            // Check minimum required cases
            if (stats.CasesWithActivity < MinPositiveCasesRequired)
            {
                reasons.Add($"Only {stats.CasesWithActivity} cases with this activity (need {MinPositiveCasesRequired}+).");
                return (RecommendationLevel.NotRecommended, reasons);
            }

            if (stats.CasesWithoutActivity < MinNegativeCasesRequired)
            {
                reasons.Add($"Only {stats.CasesWithoutActivity} cases without this activity (need {MinNegativeCasesRequired}+).");
                return (RecommendationLevel.NotRecommended, reasons);
            }

            // Temporal bias penalty
            if (stats.TemporalBias == TemporalDistribution.Concentrated)
            {
                penalties += 30;
                reasons.Add("Activity is temporally concentrated - may cause training/test data leakage.");
            }
            else if (stats.TemporalBias == TemporalDistribution.HeavilySkewed)
            {
                penalties += 15;
                reasons.Add("Activity is temporally skewed - consider with caution.");
            }

            // Rate the occurrence
            if (occurrenceRate >= HighlyRecommendedMin && occurrenceRate <= HighlyRecommendedMax)
            {
                // Ideal range
                reasons.Insert(0, $"Ideal occurrence rate ({occurrenceRate:F1}%).");
            }
            else if (occurrenceRate >= RecommendedMin && occurrenceRate <= RecommendedMax)
            {
                // Good range
                reasons.Insert(0, $"Good occurrence rate ({occurrenceRate:F1}%).");
            }
            else
            {
                // Acceptable range
                penalties += 20;
                // Insert at 0 keeps the rate reason ahead of any bias reason added earlier, even
                // though it is computed later.
                reasons.Insert(0, $"Occurrence rate ({occurrenceRate:F1}%) is outside ideal range (30-70%).");
            }

            // Note for outcome activities
            if (stats.IsLikelyOutcome)
            {
                reasons.Add("Appears to be an outcome/terminal activity - good for business predictions.");
            }

            // Note for even temporal distribution
            if (stats.TemporalBias == TemporalDistribution.EvenlyDistributed)
            {
                reasons.Add("Evenly distributed over time - suitable for walk-forward validation.");
            }

            // Determine final recommendation level
            RecommendationLevel level;
            // The level comes from penalties and rate together: a concentrated activity at 50%
            // scores 30 and only reaches Acceptable.
            if (penalties == 0 && occurrenceRate >= HighlyRecommendedMin && occurrenceRate <= HighlyRecommendedMax)
            {
                level = RecommendationLevel.HighlyRecommended;
            }
            else if (penalties <= 15 && occurrenceRate >= RecommendedMin && occurrenceRate <= RecommendedMax)
            {
                level = RecommendationLevel.Recommended;
            }
            else if (penalties <= 30)
            {
                level = RecommendationLevel.Acceptable;
            }
            else
            {
                level = RecommendationLevel.NotRecommended;
            }

            return (level, reasons);
        }
    }

    /// <summary>
    /// A recommendation for an activity as a prediction target.
    /// </summary>
    public class ActivityRecommendation
    {
        /// <summary>
        /// Name of the activity.
        /// </summary>
        public string ActivityName { get; set; } = string.Empty;

        /// <summary>
        /// Recommendation level.
        /// </summary>
        public RecommendationLevel Level { get; set; }

        /// <summary>
        /// Explanation of the recommendation.
        /// </summary>
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// The suggested prediction question(s).
        /// </summary>
        public PredictionQuestion Question { get; set; }

        /// <summary>
        /// Percentage of cases containing this activity.
        /// </summary>
        public double OccurrencePercentage { get; set; }

        /// <summary>
        /// Number of cases with the activity.
        /// </summary>
        public int CasesWithActivity { get; set; }

        /// <summary>
        /// Number of cases without the activity.
        /// </summary>
        public int CasesWithoutActivity { get; set; }

        /// <summary>
        /// Average time from case start to activity occurrence.
        /// </summary>
        public TimeSpan AverageTimeToActivity { get; set; }

        /// <summary>
        /// Whether this appears to be an outcome/terminal activity.
        /// </summary>
        public bool IsOutcomeActivity { get; set; }

        /// <summary>
        /// Temporal distribution pattern of the activity.
        /// </summary>
        public TemporalDistribution TemporalBias { get; set; }
    }

    /// <summary>
    /// A prediction question that can be asked about a target activity.
    /// </summary>
    public class PredictionQuestion
    {
        /// <summary>
        /// "Will X occur?" style question.
        /// </summary>
        public string WillOccurQuestion { get; set; } = string.Empty;

        /// <summary>
        /// "When will X occur?" style question.
        /// </summary>
        public string WhenOccurQuestion { get; set; } = string.Empty;
    }
}
