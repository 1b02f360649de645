using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.BlockViews.VariantClassification
{
    /// <summary>
    /// One row of the variant classification panel: the variant, the user's selection, the
    /// conformance result of the last run and the row's note.
    /// </summary>
    public class VariantDisplayItem
    {
        public VariantInfo Variant { get; set; }

        public VariantUserSelection UserSelection { get; set; } = VariantUserSelection.None;

        public VariantConformanceResult ConformanceResult { get; set; } = VariantConformanceResult.NotChecked;

        // Null until a conformance run scored the variant.
        public double? FitnessScore { get; set; }

        public string Note { get; set; }

        public bool IsNoteExpanded { get; set; }

        public string? RuleViolation { get; set; }

        // True while the LLM writes this row's note.
        public bool IsGeneratingNote { get; set; }

        // The model is built from the variants the user marked good.
        public bool IsInModel => UserSelection == VariantUserSelection.MarkedGood;

        public bool IsGood => UserSelection == VariantUserSelection.MarkedGood;

        public bool IsBad => UserSelection == VariantUserSelection.MarkedBad;

        // Marked bad by the user while it still fits the model.
        public bool HasConflict => ConformanceResult == VariantConformanceResult.Conflict;

        // Neither in the model nor given a result by a conformance run.
        public bool IsUnclassified => !IsInModel && ConformanceResult == VariantConformanceResult.NotChecked;
    }
}
