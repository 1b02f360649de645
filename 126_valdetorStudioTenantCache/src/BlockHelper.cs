using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Studio.TenantCache
{
    /// <summary>
    /// Static helper class for evaluating calculator blocks.
    /// </summary>
    public static class BlockHelper
    {
        /// <summary>
        /// Determines whether the specified block is a calculator that evaluates to a single value.
        /// </summary>
        /// <param name="block">The block to check.</param>
        /// <returns>True if the block is a calculator that evaluates to a single value; otherwise, false.</returns>
        public static bool IsSingleValueOutput(BaseBlock block)
        {
            // Any other block type, or a null block, yields false.
            var BaseClalculatorBlock = block as CalculatorBlock;

            if (BaseClalculatorBlock == null || BaseClalculatorBlock.OutputData == null)
            {
                return false;
            }

            // Both tests must pass: a single value of another runtime type, such as a bool or
            // decimal, is not treated as a single-value output.
            return (BaseClalculatorBlock.OutputData.HasSingleValue() && IsSingleOutputValidType(BaseClalculatorBlock));
        }

        private static bool IsSingleOutputValidType(CalculatorBlock calculatorBlock)
        {
            // The null-conditional keeps this check safe to call on its own, even when the block
            // has no output data.
            var singleValue = calculatorBlock.OutputData?.SingleValue;

            if (singleValue == null)
            {
                return false;
            }

            // Only these exact types count, so a bool, decimal, short or byte value falls through
            // and returns false.
            if (singleValue is int || singleValue is long || singleValue is double || singleValue is float || singleValue is string ||
                singleValue is System.DateTime || singleValue is System.TimeSpan)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified block is a calculator that evaluates to a table.
        /// </summary>
        /// <param name="block">The block to check.</param>
        /// <returns>True if the block is a calculator that evaluates to a table; otherwise, false.</returns>
        public static bool IsDatatableValueOutput(BaseBlock block)
        {
            var BaseClalculatorBlock = block as CalculatorBlock;

            if (BaseClalculatorBlock == null || BaseClalculatorBlock.OutputData == null)
            {
                return false;
            }

            // Any output holding at least one table counts, so a block can also pass the
            // single-value check at the same time.
            return (BaseClalculatorBlock.OutputData.TableCount > 0);
        }
    }
}
