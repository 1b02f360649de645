/*
 * Ranks a case view's variant groups by an importance score and picks the top one as the main
 * variant. SortVariantsNew fetches the groups with the AllowSelfLoops setting, stores each group's
 * score in its ImportanceScore, and orders them highest first, logging timings along the way.
 * SelectMainVariant returns the first element, or null when there is none.
 */
using System;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.Algorithm
{
    /// <summary>
    /// ImportanceScoreNoMatrix scores only FrequencySimple and Frequency_PlusLength, and any other
    /// value makes SortVariantsNew throw ValdetorEngineException.
    /// </summary>
    public enum VariantSortMethodEnum
    {
        FrequencySimple = 1,
        Local_Sum_Weights = 10,
        Global_Sum_EdgeWeightSquared_Mult_Variant_Freq = 20,
        Frequency_PlusLength = 30,
        /// <summary>
        /// Similar variants next to each other (ordered by the process map worker, not scored here).
        /// </summary>
        Cluster = 40
    }
    public class SuperVariantSort
    {
        #region public Properties

        public bool AllowSelfLoops { get; set; }
        #endregion

        #region public methods

        public SuperVariantGroup SelectMainVariant(SuperCaseView caseView, VariantSortMethodEnum variantSortMethod)
        {
            SuperVariantGroup[] vgArray = SortVariantsNew(caseView, variantSortMethod);
            if (vgArray == null || vgArray.Length == 0)
                return null;
            return vgArray[0];
        }

        public SuperVariantGroup[] SortVariantsNew(SuperCaseView caseView, VariantSortMethodEnum variantSortMethod) {
            var speedLogger = new SpeedLogger("SortVariants");

            var retVal = Array.Empty<SuperVariantGroup>();
            // An empty case view returns an empty array, which SelectMainVariant turns into null.
            if (caseView.Rows.Count == 0) {
                return retVal;
            }

            SuperVariantGroup[] variantGroupArray = caseView.GetVariantGroups(AllowSelfLoops);
            Log.Debug(speedLogger.GetLogText($"variantGroupArray - AllowSelfLoops = {AllowSelfLoops}"));

            foreach (var vg in variantGroupArray) {
                vg.ImportanceScore = ImportanceScoreNoMatrix(vg, variantSortMethod);
            }

            Log.Debug(speedLogger.GetLogText($"foreach (var vg in variantGroupArray)"));

            // orderby is stable, so groups with equal scores keep the order that GetVariantGroups
            // returned.
            var query = 
                from vg in variantGroupArray
                orderby vg.ImportanceScore descending
                select vg;
            
            retVal = query.ToArray();
            Log.Debug(speedLogger.GetLogText($@"retVal =  query.ToArray()"));
            return retVal;
        }
        #endregion

        #region private methods

        private double ImportanceScoreNoMatrix(SuperVariantGroup vg, VariantSortMethodEnum variantSortMethod)
        {
            switch (variantSortMethod)
            {
                case VariantSortMethodEnum.FrequencySimple:
                    return vg.CaseCount;
                case VariantSortMethodEnum.Frequency_PlusLength:
                    // Short variants are damped: a one-event variant with 100 cases scores 10,
                    // which ranks below a three-event variant with 11 cases.
                    if (vg.EventCount == 1)
                        return 0.1 * vg.CaseCount;
                    else if (vg.EventCount == 2)
                        return 0.2 * vg.CaseCount;
                    return vg.CaseCount;
                default:
                    throw new ValdetorEngineException($"Not a valid variant sort method: {variantSortMethod}");
            }
        }
        #endregion
    }
}
