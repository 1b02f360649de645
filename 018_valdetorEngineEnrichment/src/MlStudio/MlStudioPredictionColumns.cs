using System;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// The two columns the ML Studio prediction transform emits.
    ///
    /// For predicting <c>value</c> the transform writes a <c>Predicted value</c> column and, for
    /// classification, a <c>value confidence</c> column.
    /// </summary>
    public static class MlStudioPredictionColumns
    {
        /// <summary>
        /// For target "value" this returns "Predicted value"; null, empty or whitespace names throw
        /// before any name is built.
        /// </summary>
        public static string OutputFor(string targetColumnName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(targetColumnName);
            return "Predicted " + targetColumnName;
        }

        /// <summary>
        /// For target "value" this returns "value confidence"; the deploy sets it only for
        /// non-regression tasks.
        /// </summary>
        public static string ConfidenceFor(string targetColumnName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(targetColumnName);
            return targetColumnName + " confidence";
        }
    }
}
