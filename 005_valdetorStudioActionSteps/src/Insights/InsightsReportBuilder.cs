using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Turns executed insight notebooks into report results: the outputs of their calculator
    /// blocks, and per section the notebooks, status and headline figures.
    /// </summary>
    public class InsightsReportBuilder
    {
        /// <summary>
        /// Reads the calculator blocks of an executed notebook. The notebook counts as successful
        /// when it has calculator blocks and none of them failed.
        /// </summary>
        public InsightsNotebookResult ExtractNotebookResults(ValdetorNotebook notebook, bool createdFromTemplate, string? templateName, long executionDurationMs)
        {
            var result = new InsightsNotebookResult
            {
                NotebookId = notebook.NotebookId,
                Name = notebook.Name,
                TemplateName = templateName ?? string.Empty,
                CreatedFromTemplate = createdFromTemplate,
                ExecutionDurationMs = executionDurationMs
            };

            foreach (var block in notebook.Blocks.OfType<CalculatorBlock>())
            {
                result.BlockResults.Add(ExtractBlockResult(block));
            }

            result.Success = result.BlockResults.Count > 0 && result.BlockResults.All(b => b.Success);
            if (!result.Success)
            {
                result.ErrorMessage = result.BlockResults.Count == 0
                    ? "The notebook has no calculator blocks."
                    : string.Join("; ", result.BlockResults.Where(b => !b.Success).Select(b => $"{b.Title}: {b.ErrorMessage}"));
            }

            return result;
        }

        /// <summary>
        /// Builds a section from its notebook results: Complete when every notebook succeeded,
        /// Partial when some did, Error when none did. Key metrics are the named statistics and
        /// single values (by block title) of the successful blocks; the first value of a name wins.
        /// </summary>
        public InsightsSectionResult BuildSectionResult(InsightsSectionDefinition section, Guid investigationId, string investigationName,
            List<InsightsNotebookResult> notebookResults, long totalExecutionDurationMs)
        {
            var result = new InsightsSectionResult
            {
                SectionType = section.SectionType,
                SectionName = section.Name,
                DisplayName = section.DisplayName,
                InvestigationId = investigationId,
                InvestigationName = investigationName,
                TotalExecutionDurationMs = totalExecutionDurationMs,
                NotebookResults = notebookResults
            };

            var succeeded = notebookResults.Count(n => n.Success);
            if (succeeded > 0 && succeeded == notebookResults.Count)
            {
                result.Status = InsightsSectionStatus.Complete;
            }
            else if (succeeded > 0)
            {
                result.Status = InsightsSectionStatus.Partial;
            }
            else
            {
                result.Status = InsightsSectionStatus.Error;
            }

            var failed = notebookResults.Where(n => !n.Success).ToList();
            if (failed.Count > 0)
            {
                result.ErrorMessage = string.Join("; ", failed.Select(n => $"{(string.IsNullOrEmpty(n.TemplateName) ? n.Name : n.TemplateName)}: {n.ErrorMessage}"));
            }

            foreach (var block in notebookResults.SelectMany(n => n.BlockResults).Where(b => b.Success))
            {
                if (block.TableData != null)
                {
                    foreach (var entry in block.TableData)
                    {
                        result.KeyMetrics.TryAdd(entry.Key, entry.Value);
                    }
                }

                if (block.SingleValue != null && !string.IsNullOrEmpty(block.Title))
                {
                    result.KeyMetrics.TryAdd(block.Title, block.SingleValue);
                }
            }

            return result;
        }

        private static InsightsBlockResult ExtractBlockResult(CalculatorBlock block)
        {
            var blockResult = new InsightsBlockResult
            {
                BlockId = block.BlockId,
                Title = block.Title,
                OperatorName = block.GetOperatorTypeName(),
                Success = block.HasExecuted && !block.HasError
            };

            if (block.HasError || !block.HasExecuted)
            {
                blockResult.ErrorMessage = block.HasError ? block.ErrorMessage : "The block was not executed.";
                return blockResult;
            }

            var output = block.OutputData;
            if (output == null)
            {
                return blockResult;
            }

            if (output.HasSingleValue())
            {
                blockResult.SingleValue = ConvertValue((object)output.SingleValue);
            }

            if (output.Tables != null && output.Tables.Length > 0)
            {
                blockResult.TableCount = output.Tables.Length;
                var table = output.Tables[0];
                blockResult.FirstTableRowCount = table.Rows.Count;

                if (IsNameValueTable(table))
                {
                    blockResult.TableData = new Dictionary<string, object?>();
                    foreach (DataRow row in table.Rows)
                    {
                        var key = row[0]?.ToString();
                        if (!string.IsNullOrEmpty(key))
                        {
                            blockResult.TableData[key] = ConvertValue(row[1]);
                        }
                    }
                }
                else
                {
                    blockResult.TableRows = table.Rows.Cast<DataRow>()
                        .Select(row => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => ConvertValue(row[c])))
                        .ToList();
                }
            }

            return blockResult;
        }

        /// <summary>
        /// A statistics table: its first two columns are a name and its value.
        /// </summary>
        private static bool IsNameValueTable(DataTable table)
        {
            if (table.Columns.Count < 2)
            {
                return false;
            }

            var first = table.Columns[0].ColumnName.ToLowerInvariant();
            var second = table.Columns[1].ColumnName.ToLowerInvariant();
            return (first == "name" || first == "label" || first == "metric") &&
                   (second == "value" || second == "count" || second == "result");
        }

        /// <summary>
        /// Keeps numbers, text and booleans; dates become ISO text and durations total seconds, as
        /// the metric extractor reads them.
        /// </summary>
        private static object? ConvertValue(object? value)
        {
            return value switch
            {
                null => null,
                DBNull => null,
                DateTime dt => dt.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                TimeSpan ts => ts.TotalSeconds,
                int or long or double or decimal or float or string or bool => value,
                _ => value.ToString()
            };
        }
    }
}
