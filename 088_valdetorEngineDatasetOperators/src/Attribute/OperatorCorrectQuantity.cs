using System;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Repairs event quantities that were stored scaled up by a power of ten, using itemCost *
    /// quantity ≈ total. The dividing factor goes into NewAttributeName.
    /// </summary>
    public class OperatorCorrectQuantity : IEnrichmentOperator
    {
        public string ItemCostColumnName { get; set; }

        public string QuantityColumnName { get; set; }

        public string TotalColumnName { get; set; }

        public string NewAttributeName { get; set; } = "QuantityFactor";

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Any of the three columns missing ends the run without adding the column.
            if (log.EventTable.HasColumn(this.QuantityColumnName) == false)
            {
                return log;
            }

            if (log.EventTable.HasColumn(this.ItemCostColumnName) == false)
            {
                return log;
            }

            if (log.EventTable.HasColumn(this.TotalColumnName) == false)
            {
                return log;
            }

            log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Single, false, SuperColumnType.Calculated, null, null, NewAttributeName, DisplayFormatEnum.Number2);

            foreach (var caseRow in log.CaseView.Rows)
            {
                foreach (SuperEventRow eventRow in caseRow.Events)
                {
                    // The "as float?" casts give null for values not stored as float, so such rows
                    // are skipped.
                    var itemCost = eventRow.GetValue(ItemCostColumnName) as float?;
                    var quantity = eventRow.GetValue(QuantityColumnName) as float?;
                    var total = eventRow.GetValue(TotalColumnName) as float?;

                    if (itemCost.HasValue && quantity.HasValue && total.HasValue && itemCost.Value != 0 && quantity.Value != 0 && total.Value != 0)
                    {
                        var originalQuantity = quantity.Value;

                        // Rows already within 0.01 of the total are left untouched, and no factor
                        // is written for them.
                        if (!CompareValues(itemCost, total, originalQuantity))
                        {
                            var (adjustedQuantity, factor) = GetBestQuantityValueAndFactor(itemCost.Value, quantity.Value, total.Value);

                            eventRow.SetValue(QuantityColumnName, adjustedQuantity);
                            eventRow.SetValue(NewAttributeName, factor);
                        }
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Finds the best quantity value and the factor used to adjust it.
        /// </summary>
        /// <param name="cost">The cost per unit.</param>
        /// <param name="quantity">The original quantity value.</param>
        /// <param name="total">The total cost value.</param>
        /// <returns>A tuple containing the best quantity value and the factor used to adjust it.</returns>
        private (float BestQuantity, float Factor) GetBestQuantityValueAndFactor(float cost, float quantity, float total)
        {
            // A bestFactor of 0 means no division improved the fit; the original quantity is still
            // written back with factor 0.
            float bestQuantity = quantity;
            float bestFactor = 0;
            float minDifference = CalcDiffAbs(cost, quantity, total);
            float currentFactor = 1;

            // Test factors from 10 to 10,000,000,000
            for (int exponent = 1; exponent <= 10; exponent++)
            {
                currentFactor *= 10;
                // Example: cost 2.5, quantity 400, total 10 gives a factor of 100 and a quantity
                // of 4, since 4 * 2.5 = 10. Only a strictly smaller difference replaces the best,
                // so ties keep the smaller factor.
                float adjustedQuantity = quantity / currentFactor;
                float diff = CalcDiffAbs(cost, adjustedQuantity, total);

                if (diff < minDifference)
                {
                    bestQuantity = adjustedQuantity;
                    bestFactor = currentFactor;
                    minDifference = diff;
                }
            }

            return (bestQuantity, bestFactor);
        }

        /// <summary>
        /// Computes the absolute difference between the calculated total and the provided total.
        /// </summary>
        /// <param name="itemCostValue">The cost per unit.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="totalValue">The provided total cost.</param>
        /// <returns>The absolute difference (always positive) as a float.</returns>
        private static float CalcDiffAbs(double itemCostValue, double quantity, double totalValue)
        {
            return (float)Math.Abs(quantity * itemCostValue - totalValue);
        }

        /// <summary>
        /// Compares if the product of itemCost and newQuantity is approximately equal to the total cost.
        /// </summary>
        /// <param name="itemCostValue">The cost per unit.</param>
        /// <param name="totalValue">The provided total cost.</param>
        /// <param name="newQuantity">The adjusted quantity.</param>
        /// <returns><c>true</c> if the absolute difference is less than 0.01; otherwise, <c>false</c>.</returns>
        private static bool CompareValues(double? itemCostValue, double? totalValue, double newQuantity)
        {
            return Math.Abs(newQuantity * itemCostValue.Value - totalValue.Value) < 0.01;
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            // The operator counts as done once its factor column exists.
            return log.EventTable.HasColumn(this.NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }
    }
}
