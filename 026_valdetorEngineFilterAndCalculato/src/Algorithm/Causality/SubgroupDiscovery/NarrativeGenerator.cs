using System.Globalization;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// Turns an adjudicated rule into one plain-English paragraph: what the rule matches, how often
/// the outcome happens there against the baseline, the effect left after propensity adjustment,
/// and what the badge allows one to claim.
/// </summary>
public static class NarrativeGenerator
{
    public static string Generate(AdjudicatedRule adjudicatedRule, string outcomeName)
    {
        var rule = adjudicatedRule.Rule;
        var culture = CultureInfo.InvariantCulture;

        var text = string.Format(culture,
            "When {0}, {1} happens in {2:P1} of {3} cases ({4} of them), against {5:P1} overall ({6:0.00}x). ",
            rule.Description, outcomeName, rule.RateInRule, rule.CaseCount, rule.OutcomeCount, rule.BaselineRate, rule.Lift);

        var adjustment = adjudicatedRule.AdjustmentResult;
        text += string.Format(culture,
            "After adjusting for the other case attributes the difference is {0:+0.0;-0.0;0.0} percentage points{1}. ",
            adjustment.AdjustedEffect * 100, adjustment.IsSignificant ? ", which is significant" : ", which is not significant");

        text += adjudicatedRule.Badge switch
        {
            CausalBadge.Causal => "Both the process structure and the adjusted effect support a causal link.",
            CausalBadge.LikelyCausal => "The process structure supports a causal link, but the adjusted effect does not persist.",
            CausalBadge.Associated => "The adjusted effect persists, but the process structure gives no causal support: treat it as an association.",
            _ => "Neither the process structure nor the adjusted effect supports it: this is a correlation only.",
        };

        return text;
    }
}
