/*
 * Finds likely duplicate invoices in a case view by scoring pairs of rows and reporting rows whose
 * best pair score is above ScoreThreshold. Calculate caps the input at the 10000 most recent cases
 * and picks compare columns from the process name. CalculateScores then walks the rows in order,
 * removing each one from a pending list and comparing it with every row still pending, so each
 * pair is scored once. Rows above the threshold fill a case table and a count table inside
 * OutputDuplicateInvoices. ProgressEvent reports percentages during scoring and 100 at the end,
 * and settings round-trip as JSON with only ScoreThreshold read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.SuperLogging;
namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    public class CalculatorDuplicateInvoices : CalculatorBase, ICalculator<OutputDuplicateInvoices>
    {
        /// <summary>
        /// Column names shared by CreateMainTable and the fill methods, so table creation and row
        /// writes use the same keys.
        /// </summary>
        private const string CaseIdColumnName = "CaseId";

        private const string ScoreColumnName = "Score";

        private const string ReasonColumnName = "Reason";

        private const string CaseViewColumnName = "CaseView";

        /// <summary>
        /// Cut-off applied in Calculate: only rows whose MaxScore is strictly greater than this
        /// reach the output, so a row scoring exactly 200 with the default is dropped. It is the
        /// one value LoadSettingsFromText restores.
        /// </summary>
        public double ScoreThreshold { get; set; } = 200;

        /// <summary>
        /// Raised with a percentage from CalculateScores and with 100 when Calculate finishes;
        /// exceptions from handlers are caught and logged so they do not stop the run.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        //------------------------------------------------
        //                 IsCaseViewValid
        //------------------------------------------------

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            // Only AccountsPayable and AccountsReceivable logs pass without a warning; a
            // ProcureToPay log, for example, gets the warning message on this local result.
            if (caseView.Log.ProcessName != "AccountsPayable" && caseView.Log.ProcessName != "AccountsReceivable")
            {
                result.ResultType = BlockResultTypeEnum.Warning;
                result.AddWarningMessage("Calculator only works for: AccountsPayable and AccountsReceivable");
            }

            return new CalculatorResult(true);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        //------------------------------------------------
        //                 Calculate
        //------------------------------------------------

        public OutputDuplicateInvoices Calculate(SuperCaseView inputCaseView)
        {
            var caseView = inputCaseView;
            // Large views are cut to the 10000 cases with the latest start time, which bounds the
            // pairwise scoring: 10000 rows already mean 10000 × 9999 / 2 = 49,995,000 pair
            // comparisons. With 25000 rows, the 15000 oldest are left out.
            if (inputCaseView.Rows.Count > 10000)
            {
                var cases = inputCaseView.Rows.Select(c => new
                    {
                        c = c,
                        startTime = c.CalcCaseStartTime()
                    })
                    .OrderByDescending(a => a.startTime)
                    .Select(a => a.c);
                var caseRows = cases.Take(10000);
                // The trimmed view shares the original case table but holds only the selected
                // rows.
                caseView = new SuperCaseView(inputCaseView.CaseTable, caseRows.ToArray());
            }


            var validateResult = IsCaseViewValid(caseView);

            if (!validateResult.IsOk)
                return EmptyResultWithError(validateResult.GetFullMessage());

            // Filled only for AccountsPayable; for any other process the list stays empty and each
            // pair comparison carries no column results.
            var compareColumnList = new List<CompareColumn>();

            switch (caseView.Log.ProcessName)
            {
                case "ProcureToPay":
                    var attributeNames = new[]
                    {
                        ProcureToPayStandardAttributes.InvoiceDocumentDate.Name,
                        ProcureToPayStandardAttributes.TotalLineValue.Name,
                        ProcureToPayStandardAttributes.Vendor.Name,
                        ProcureToPayStandardAttributes.Currency.Name,
                        ProcureToPayStandardAttributes.ItemName.Name
                    };
                    break;

                case "AccountsPayable":
                    attributeNames = new[]
                    {
                        AccountsPayableStandardAttributes.DueDate.Name,
                        AccountsPayableStandardAttributes.TotalAmountValue.Name,
                        AccountsPayableStandardAttributes.Vendor.Name,
                        AccountsPayableStandardAttributes.Currency.Name
                    };
                    // Invoice id, currency and vendor are compared by Levenshtein similarity,
                    // while amount and invoice document date use a binary compare typed as double
                    // and DateTime.
                    compareColumnList.Add(new CompareColumn(AccountsPayableStandardAttributes.InvoiceId.Name, 50, EnumCompareMethod.LevenshteinSimilarity, TypeEnum.Unknown, 0.2));
                    compareColumnList.Add(new CompareColumn(AccountsPayableStandardAttributes.Currency.Name, 50, EnumCompareMethod.LevenshteinSimilarity, TypeEnum.Unknown, 0.2));
                    compareColumnList.Add(new CompareColumn(AccountsPayableStandardAttributes.Vendor.Name, 50, EnumCompareMethod.LevenshteinSimilarity, TypeEnum.Unknown, 0.2));
                    compareColumnList.Add(new CompareColumn(AccountsPayableStandardAttributes.TotalAmountValue.Name, 50, EnumCompareMethod.BinaryCompare, TypeEnum.Double, 0.2));
                    compareColumnList.Add(new CompareColumn(AccountsPayableStandardAttributes.InvoiceDocumentDate.Name, 50, EnumCompareMethod.BinaryCompare, TypeEnum.DateTime, 0.2));
                    break;

                case "AccountsReceivable":
                    break;
            }

            var stopwatch = Stopwatch.StartNew();
            Console.WriteLine($"Time: {stopwatch.ElapsedMilliseconds} ms");

            // Scores come back sorted by MaxScore from high to low, so the filtered array and the
            // table built from it keep that order.
            var rowScores = CalculateScores(caseView, compareColumnList)
                .Where(p => p.MaxScore > ScoreThreshold).ToArray();

            var table = CreateMainTable();
            FillTable(table, rowScores);

            var duplicateResults = new OutputDuplicateInvoices()
            {
                OperatorName = GetType().Name ?? "",
                Tables = new[]
                {
                    table, CreateInfoTable(rowScores)
                },
                Result = new CalculatorResult(true),
                RemovedCaseView = null,
                RowScores = rowScores
            };

            // A failing progress subscriber is logged here and does not discard the finished
            // result.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return duplicateResults;
        }

        /// <summary>
        /// Prints to the console, day by day, groups of invoices that share an invoice document
        /// date and an exact total amount, with their case id, amount, vendor and due date.
        /// </summary>
        private static void SearchByDay(SuperCaseView caseView)
        {
            var dates = caseView.Rows.Select(c => new
                {
                    row = c,
                    invoiceDate = c.GetValue(AccountsPayableStandardAttributes.InvoiceDocumentDate.Name)
                })
                .Where(a => a.invoiceDate != null)
                .Select(a => ((DateTime)a.invoiceDate).Date);
            
            var first = dates.FirstOrDefault();
            var last = dates.LastOrDefault();

            // Steps one calendar day at a time from first to last inclusive, filtering the whole
            // view to that day with DayEqual.
            for (var date = first; date <= last; date = date.AddDays(1))
            {
                var filter = new FilterAttribute()
                {
                    ColumnName = AccountsPayableStandardAttributes.InvoiceDocumentDate.Name,
                    CompareMethod = CompareMethodEnum.DayEqual,
                    CompareValue = date
                };
                var dayCaseView = filter.Filter(caseView);
                if (dayCaseView.Rows.Count > 1)
                {
                    // Rows are grouped by exact amount; only amounts that are not null and are
                    // shared by two or more rows on the same day are kept.
                    var amountGroups = dayCaseView.Rows.Select(c => new
                        {
                            c = c,
                            value = c.GetValue(AccountsPayableStandardAttributes.TotalAmountValue.Name)
                        })
                        .GroupBy(a => a.value, a => a.c)
                        .Where(grp => grp.Count() > 1 && grp.Key != null);
                    if (amountGroups.Any())
                    {
                        Console.WriteLine($"-----------------------   {date} to {last}   -----------------------   ");
                        foreach (var g in amountGroups)
                        {

                            // The group's rows are re-read by filtering the day view for that
                            // amount with Equal before each one is printed.
                            var subFilter = new FilterAttribute();
                            subFilter.ColumnName = AccountsPayableStandardAttributes.TotalAmountValue.Name;
                            subFilter.CompareMethod = CompareMethodEnum.Equal;
                            subFilter.CompareValue = g.Key;
                            var amountCaseView = subFilter
                                .Filter(dayCaseView);
                            foreach (var row in amountCaseView.Rows)
                            {
                                Console.WriteLine(
                                    $"CaseId: {row.CaseIdString}, {row.GetValue(AccountsPayableStandardAttributes.TotalAmountValue.Name)}, " +
                                    $"Vendor={row.GetValue(AccountsPayableStandardAttributes.Vendor.Name)}, Due={row.GetValue(AccountsPayableStandardAttributes.DueDate.Name)}, ");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the rows into a pending list, then repeatedly takes the first pending row and
        /// scores it against every row still pending. Results whose best score is below
        /// DuplicateScoreForOneRow.MinimumScore are dropped, and the rest are returned with the
        /// highest MaxScore first.
        /// </summary>
        private DuplicateScoreForOneRow[] CalculateScores(SuperCaseView caseView, List<CompareColumn> compareColumnList)
        {
            var scores = new List<DuplicateScoreForOneRow>();
            var rowsNotProcessedList = new List<SuperCaseRow>(caseView.Rows);
            var compareRow = PopNextRow(rowsNotProcessedList);
            var rowCounter = 1;
            int previousPercent = 0;
            var stopwatch = Stopwatch.StartNew();
            while (compareRow != null)
            {
                
                var scorePair = CalculateScore(compareRow, rowsNotProcessedList, compareColumnList);
                if (scorePair.MaxScore >= DuplicateScoreForOneRow.MinimumScore)
                {
                    scores.Add(scorePair);
                }

                rowCounter++;
                // Because rowCounter is incremented before this line, the percentage runs slightly
                // ahead. With 200 rows, after the first row rowCounter is 2, so 0.5 + 100 × 2 /
                // 200 = 1.5, which truncates to 1.
                var percentComplete = 0 + (int)(0.5 + (100.0 * rowCounter) / caseView.Rows.Count);
                try
                {
                    // A report fires when the percentage rises or when more than 200 ms have
                    // passed since the last report, so slow stretches still report; the stopwatch
                    // restarts after each report.
                    if (percentComplete > previousPercent || stopwatch.ElapsedMilliseconds > 200)
                    {
                        ProgressEvent?.Invoke(percentComplete);
                        previousPercent = percentComplete;
                        stopwatch.Restart();
                    }

                }
                catch (Exception error)
                {
                    Log.Error(error, error.Message ?? "");

                }


                compareRow = PopNextRow(rowsNotProcessedList);
            }

            return scores.OrderByDescending(p => p.MaxScore).ToArray();
        }

        /// <summary>
        /// Removes and returns the front row, or returns null when none remain, which ends the loop
        /// in CalculateScores.
        /// </summary>
        private static SuperCaseRow PopNextRow(List<SuperCaseRow> rowsNotProcessedList)
        {
            if (rowsNotProcessedList.Count == 0)
                return null;

            var row = rowsNotProcessedList[0];
            rowsNotProcessedList.RemoveAt(0);
            return row;
        }

        /// <summary>
        /// Builds one CompareTwoRows for each pending row. It holds one similarity per compare
        /// column, computed by that column from the two rows' values for its attribute, and each
        /// comparison is handed to the score object collecting results for compareRow.
        /// </summary>
        private static DuplicateScoreForOneRow CalculateScore(SuperCaseRow compareRow,
            List<SuperCaseRow> rowsNotProcessedList,
            List<CompareColumn> compareColumnList)
        {
            var scorePair = new DuplicateScoreForOneRow();
            foreach (var otherRow in rowsNotProcessedList)
            {
                var compareResult = new CompareTwoRows(compareRow, otherRow);
                foreach (var column in compareColumnList)
                {
                    var value1 = compareRow.GetValue(column.AttributeName);
                    var value2 = otherRow.GetValue(column.AttributeName);
                    double similarity = column.CalculateSimilarity(value1, value2);
                    compareResult.CompareColumnList.Add(new CompareColumnWithResult(column, similarity));

                }
                scorePair.AddTwoRowCompareAsNeeded(compareResult);
            }

            return scorePair;
        }
        
        /// <summary>
        /// Error result: it holds only an empty main table and a failed CalculatorResult carrying
        /// the message and the optional exception, and RowScores is left unset.
        /// </summary>
        private OutputDuplicateInvoices EmptyResultWithError(string errorMessage, Exception exception = null)
        {
            var table = CreateMainTable();

            var result = new OutputDuplicateInvoices()
            {
                OperatorName = GetType().Name ?? "",
                Tables = new[]
                {
                    table
                },
                Result = new CalculatorResult(false),
                RemovedCaseView = null
            };

            result.Result.AddErrorMessage(errorMessage);
            result.Result.Exception = exception;

            return result;
        }

        //-----------------------------------------------
        //              CreateMainTable
        //-----------------------------------------------
        private static DataTable CreateMainTable()
        {
            // Main output table with case id, score and reason columns, plus a CaseView object
            // column flagged Hidden through ExtendedProperties.
            var table = new DataTable("CalculatorValueOverTime")
            {
                Columns =
                {
                    new DataColumn
                    {
                        ColumnName = CaseIdColumnName,
                        DataType = typeof(string),
                        Caption = "Case Id"
                    },
                    new DataColumn
                    {
                        ColumnName = ScoreColumnName,
                        DataType = typeof(double),
                        Caption = "Duplicate Score"
                    },
                    new DataColumn
                    {
                        ColumnName = ReasonColumnName,
                        DataType = typeof(string),
                        Caption = "Duplicate Reason"
                    }
                }
            };

            var caseViewColumn = new DataColumn
            {
                ColumnName = CaseViewColumnName,
                DataType = typeof(object),
                Caption = CaseViewColumnName
            };
            caseViewColumn.ExtendedProperties.Add("Hidden", true);
            table.Columns.Add(caseViewColumn);
            

            return table;
        }

        /// <summary>
        /// Writes one table row per score entry, using the case id from Row1 of the entry's first
        /// compared pair and the entry's MaxScore; the Reason and CaseView cells stay DBNull.
        /// </summary>
        private static void FillTable(DataTable table, DuplicateScoreForOneRow[] rowScores)
        {
            for (int i = 0; i < rowScores.Length; i++)
            {
                var element = rowScores[i];
                var row = element.CompareRows[0].Row1;
                var newRow = table.NewRow();
                newRow[CaseIdColumnName] = row.CaseIdString;
                newRow[ScoreColumnName] = element.MaxScore;
                table.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Name/Value table with a single row counting the scores that passed the threshold.
        /// </summary>
        private static DataTable CreateInfoTable(DuplicateScoreForOneRow[] rowScores)
        {
            var table = new DataTable("Counts")
                            {
                                Columns =
                                    {
                                        new DataColumn
                                            {
                                                ColumnName = "Name",
                                                DataType = typeof(string),
                                                Caption = "Name"
                                            },
                                        new DataColumn
                                            {
                                                ColumnName = "Value",
                                                DataType = typeof(object),
                                                Caption = "Value"
                                            }
                                    }
                            };

            AddRow(table, "Potential Duplicates", rowScores.Length);

            return table;
        }

        /// <summary>
        /// A null value leaves the Value cell as DBNull instead of assigning it.
        /// </summary>
        private static void AddRow(DataTable table, string name, object value)
        {
            var newRow = table.NewRow();
            newRow["Name"] = name;
            if (value != null)
            {
                newRow["Value"] = value;
            }
            table.Rows.Add(newRow);
        }

        /// <summary>
        /// Writes up to the first 10 rows of the view with placeholder scores of i × 13.3 and a
        /// fixed reason text; for example, index 3 gets 39.9.
        /// </summary>
        private static void FillSampleTable(DataTable table, SuperCaseView caseView)
        {
            var maxRows = 10;
            if (caseView.Rows.Count < maxRows)
            {
                maxRows = caseView.Rows.Count;
            }

            for (var i = 0; i < maxRows; i++)
            {
                var row = caseView.Rows[i];
                var newRow = table.NewRow();
                newRow[CaseIdColumnName] = row.CaseIdString;
                newRow[ScoreColumnName] = i * 13.3;
                newRow[ReasonColumnName] = "This is sample reason";
                table.Rows.Add(newRow);
            }
        }

        //------------------------------------------
        //      Save/Load Settings to/from String
        //------------------------------------------

        public void LoadSettingsFromText(string text)
        {
            // The text is read as a whole CalculatorDuplicateInvoices, but only ScoreThreshold is
            // copied. A null result, as from the JSON literal null, leaves the current threshold
            // in place.
            var warning = JsonConvert.DeserializeObject<CalculatorDuplicateInvoices>(text);
            if (warning != null)
            {
                ScoreThreshold = warning.ScoreThreshold;
            }
        }

        public string SaveSettingsToString()
        {
            // Serializes this instance through ValdetorJson, as the counterpart to
            // LoadSettingsFromText.
            return ValdetorJson.SerializeObject(this);
        }
    } // of the class Calculator.Advanced.CalculatorDuplicateInvoices
}
