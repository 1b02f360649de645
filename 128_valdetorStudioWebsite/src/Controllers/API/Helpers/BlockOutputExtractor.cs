/*
 * Builds a BlockOutputDto describing one block's run by probing an arbitrary block object at
 * runtime instead of through a fixed interface. ExtractBlockOutput first reads the block's type
 * name, its executed flag, its name and its timing. It then routes on the lowercased type name:
 * filter blocks get case-count statistics, calculator, insight and dashboard blocks get tables or
 * a single value, and every other block gets "None". Most lookups by name go through
 * GetPropertyValue, which returns null instead of throwing, so a missing member falls back to a
 * default. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Studio.Website.Controllers.API.DTOs;

namespace valdetor.Studio.Website.Controllers.API.Helpers
{
    /// <summary>
    /// Helper class to extract output information from blocks
    /// </summary>
    public static class BlockOutputExtractor
    {
        /// <summary>
        /// Extract block output information from any block
        /// </summary>
        public static BlockOutputDto ExtractBlockOutput(dynamic block, int executionOrder)
        {
            // Get operator type name
            string operatorType = "";
            // If the block has no GetOperatorTypeName method, the dynamic call throws a runtime
            // binder exception, and the catch falls back to the CLR type name.
            try
            {
                operatorType = block.GetOperatorTypeName() ?? "";
            }
            catch
            {
                operatorType = block.GetType().Name ?? "";
            }

            // Check if block has executed
            bool hasExecuted = false;
            try
            {
                // Only a real bool value counts as executed; a missing member or a value of any
                // other type leaves the flag false.
                var hasExecutedProp = GetPropertyValue(block, "HasExecuted");
                if (hasExecutedProp != null && hasExecutedProp is bool)
                {
                    hasExecuted = (bool)hasExecutedProp;
                }
            }
            catch
            {
                hasExecuted = false;
            }

            // BlockId is read by dynamic binding outside any try, so a block without it throws to
            // the caller. The name falls back from BlockName to Title to "".
            var dto = new BlockOutputDto
            {
                BlockId = block.BlockId,
                BlockType = operatorType,
                BlockName = GetPropertyValue(block, "BlockName")?.ToString() ?? GetPropertyValue(block, "Title")?.ToString() ?? "",
                ExecutionOrder = executionOrder,
                IsExecuted = hasExecuted
            };

            // Extract execution time from the first timing property the block type declares
            var blockType = block.GetType();
            // These lookups are exact and case-sensitive, unlike GetPropertyValue, and they see
            // properties only, not fields.
            var executionTimeProp = blockType.GetProperty("ExecutionTime");
            var executionDurationProp = blockType.GetProperty("ExecutionDuration");
            var elapsedTimeProp = blockType.GetProperty("ElapsedTime");
            TimeSpan? executionTime = null;

            // The first property that exists wins even when its value is not a TimeSpan. For
            // example, if ExecutionTime is declared as a long, executionTime stays null and
            // ExecutionDuration is never read.
            if (executionTimeProp != null)
            {
                object timeValue = executionTimeProp.GetValue(block);
                if (timeValue is TimeSpan)
                {
                    executionTime = (TimeSpan)timeValue;
                }
            }
            else if (executionDurationProp != null)
            {
                object durationValue = executionDurationProp.GetValue(block);
                if (durationValue is TimeSpan)
                {
                    executionTime = (TimeSpan)durationValue;
                }
            }
            else if (elapsedTimeProp != null)
            {
                object elapsedValue = elapsedTimeProp.GetValue(block);
                if (elapsedValue is TimeSpan)
                {
                    executionTime = (TimeSpan)elapsedValue;
                }
            }

            if (executionTime.HasValue)
            {
                var ts = executionTime.Value;
                // Zero or negative durations leave ExecutionTimeMilliseconds unset. A value of 1.5
                // seconds is stored as 1500.
                if (ts.TotalMilliseconds > 0)
                {
                    dto.ExecutionTimeMilliseconds = (decimal)ts.TotalMilliseconds;
                }
            }

            // If block hasn't executed, return early with None type
            if (!hasExecuted)
            {
                // Timing was filled in above, so even a block that did not execute still reports
                // its duration.
                dto.OutputType = "None";
                return dto;
            }

            // Determine output type based on block type
            string blockTypeLower = operatorType?.ToLower() ?? "";

            // The filter check comes first, so a type such as "DashboardFilter" is treated as a
            // filter. Matching is by substring, which means "DataFilterBlock" also matches.
            if (blockTypeLower.Contains("filter"))
            {
                dto.OutputType = "Statistics";
                dto.FilterStats = ExtractFilterStatistics(block);
            }
            else if (blockTypeLower.Contains("calculator") || blockTypeLower.Contains("insight") || blockTypeLower.Contains("dashboard"))
            {
                ExtractCalculatorOutput(block, dto);
            }
            else
            {
                dto.OutputType = "None";
            }

            return dto;
        }

        /// <summary>
        /// Extract filter statistics from filter block
        /// </summary>
        private static FilterStatisticsDto ExtractFilterStatistics(dynamic block)
        {
            try
            {
                // A block with no Output member makes this dynamic read throw; the outer catch
                // then returns all-zero statistics.
                var output = block.Output;
                int casesBeforeFilter = 0;
                int casesAfterFilter = 0;

                if (output != null)
                {
                    // Get cases before filter
                    try
                    {
                        // GetCount turns this value into a number. It works for collections and
                        // strings, but a bare number has no Count, Length or enumerator, so it
                        // yields 0.
                        var countBefore = GetPropertyValue(output, "CaseforioBeforeFilter");
                        if (countBefore != null)
                        {
                            casesBeforeFilter = GetCount(countBefore);
                        }
                    }
                    catch { }

                    // Get cases after filter
                    try
                    {
                        var countAfter = GetPropertyValue(output, "Caseforio");
                        if (countAfter != null)
                        {
                            casesAfterFilter = GetCount(countAfter);
                        }
                    }
                    catch { }
                }

                // With 200 cases before and 150 after, 50 are removed and the rate is 25.00. If
                // there are more cases after than before, the removed count goes negative. When
                // there are zero cases before, the rate is 0, which avoids dividing by zero.
                int casesRemoved = casesBeforeFilter - casesAfterFilter;
                decimal percentageRemoved = casesBeforeFilter > 0 ? ((decimal)casesRemoved / casesBeforeFilter) * 100 : 0;

                return new FilterStatisticsDto
                {
                    CasesBeforeFilter = casesBeforeFilter,
                    CasesAfterFilter = casesAfterFilter,
                    CasesRemoved = casesRemoved,
                    PercentageRemoved = Math.Round(percentageRemoved, 2)
                };
            }
            catch (Exception)
            {
                return new FilterStatisticsDto
                {
                    CasesBeforeFilter = 0,
                    CasesAfterFilter = 0,
                    CasesRemoved = 0,
                    PercentageRemoved = 0
                };
            }
        }

        /// <summary>
        /// Extract calculator/insight block output (tables or single value)
        /// </summary>
        private static void ExtractCalculatorOutput(dynamic block, BlockOutputDto dto)
        {
            try
            {
                // OutputData is preferred; Output is used only when OutputData is missing or null.
                var outputData = GetPropertyValue(block, "OutputData") ?? GetPropertyValue(block, "Output");

                if (outputData == null)
                {
                    dto.OutputType = "None";
                    return;
                }

                // Check for tables
                var tables = GetPropertyValue(outputData, "Tables");
                var singleValue = GetPropertyValue(outputData, "SingleValue");
                var value = GetPropertyValue(outputData, "Value") ?? GetPropertyValue(outputData, "OutputValue");

                // Tables take precedence over a single value. If Tables is not enumerable, the
                // cast yields null and HasItems returns false.
                if (tables != null && HasItems(tables as System.Collections.IEnumerable))
                {
                    dto.OutputType = "Tables";
                    dto.Tables = new List<TableDto>();

                    int tableIndex = 1;
                    // Items that are not DataTables are skipped and do not advance tableIndex.
                    // Fallback names therefore run Table_1, Table_2 and so on, counting only
                    // DataTables.
                    foreach (var table in (tables as System.Collections.IEnumerable))
                    {
                        if (table is System.Data.DataTable dataTable)
                        {
                            string tableName = GetPropertyValue(table, "TableName")?.ToString() ?? $"Table_{tableIndex}";
                            dto.Tables.Add(DataTableConverter.ConvertToTableDto(dataTable, tableName));
                            tableIndex++;
                        }
                    }
                }
                else if (singleValue != null || value != null)
                {
                    dto.OutputType = "SingleValue";
                    // SingleValue wins over Value and OutputValue; the raw object is passed to the
                    // DTO unchanged.
                    dto.SingleValue = singleValue ?? value;
                }
                else
                {
                    dto.OutputType = "None";
                }
            }
            catch (Exception)
            {
                // Any exception while reading output falls back to "None" instead of leaving a
                // partly filled result. Tables already added stay in dto.Tables.
                dto.OutputType = "None";
            }
        }

        /// <summary>
        /// Get a property value from an object using reflection
        /// </summary>
        private static object GetPropertyValue(object obj, string name)
        {
            if (obj == null) return null;

            try
            {
                var type = obj.GetType();

                // Try property first
                var prop = type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (prop != null)
                {
                    return prop.GetValue(obj);
                }

                // Try field
                var field = type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (field != null)
                {
                    return field.GetValue(obj);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Get count from a collection or property
        /// </summary>
        private static int GetCount(object collection)
        {
            if (collection == null) return 0;

            try
            {
                // Check if it's a collection with Count property
                var countProp = GetPropertyValue(collection, "Count");
                if (countProp != null)
                {
                    // The value is parsed from its text, so any integer type works: a long 42
                    // becomes "42" and then 42. A value that does not parse falls through to the
                    // Length check.
                    if (int.TryParse(countProp.ToString(), out int count))
                        return count;
                }

                // Check if it's a collection with Length property
                var lengthProp = GetPropertyValue(collection, "Length");
                // A string has no Count but does have Length, so a string yields its character
                // count.
                if (lengthProp != null)
                {
                    if (int.TryParse(lengthProp.ToString(), out int length))
                        return length;
                }

                // Try to enumerate and count
                if (collection is System.Collections.IEnumerable enumerable)
                {
                    // This is the last resort, and it enumerates the whole sequence to count it.
                    return enumerable.Cast<object>().Count();
                }
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Check if collection has items
        /// </summary>
        private static bool HasItems(System.Collections.IEnumerable collection)
        {
            if (collection == null) return false;

            var enumerator = collection.GetEnumerator();
            // Only the first element is requested, so this answers emptiness without walking the
            // whole collection.
            return enumerator.MoveNext();
        }
    }
}
