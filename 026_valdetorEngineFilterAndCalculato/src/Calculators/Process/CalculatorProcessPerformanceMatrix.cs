/*
 * Builds a two-row matrix that crosses a per-row performance label (Fast, Normal, Slow, Extreme)
 * with a per-row boolean conformance flag, and offers static helpers to find which case-table
 * columns can serve as those two inputs. Calculate first checks settings with IsCaseViewValid,
 * then groups the case view's rows by the pair of values read from PerformanceAttributeName and
 * ConformanceIssueAttribute. It turns each group into a fraction, a count and a sub-view in a
 * DataTable. The two attribute names are the only state, set directly or through
 * LoadSettingsFromText, and they must be non-null before Calculate produces a table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using ValidationAndSuggestionReturn = valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Process
{
    public class CalculatorProcessPerformanceMatrix : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// These four labels serve twice: as the cell values looked for in the performance column
        /// and as the names of the percentage columns in the output table.
        /// </summary>
        public const string Fast = "Fast";
        public const string Normal = "Normal";
        public const string Slow = "Slow";
        public const string Extreme = "Extreme";

        // Constants
        public const string ConformanceIssue = "Conformance Issue";
        /// <summary>
        /// Accepted as a valid performance value by ValidatePerformanceColumnSelection, but
        /// Calculate has no column for it, so such rows only enlarge the total.
        /// </summary>
        public const string Negative = "Negative";

        // Properties
        public string PerformanceAttributeName { get; set; }
        /// <summary>
        /// Defaults to a calculated column name; LoadSettingsFromText falls back to this default
        /// when the saved JSON leaves the property out, because deserialization builds a fresh
        /// instance.
        /// </summary>
        public string ConformanceIssueAttribute { get; set; } = "~calc~ConformanceIssue";

        // Events
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks only that both attribute names are set, returning at the first null, so the error
        /// message names a single property; the caseView argument is not inspected.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (PerformanceAttributeName == null)
                return result.AddErrorMessage($"{nameof (PerformanceAttributeName)} == null");

            if (ConformanceIssueAttribute == null)
                return result.AddErrorMessage($"{nameof (ConformanceIssueAttribute)} == null");

            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// An invalid configuration returns an output carrying only the failed result and no
        /// tables; otherwise the output holds exactly one DataTable with a false row followed by a
        /// true row.
        /// </summary>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var output = new CalculatorOutputBase { OperatorName = nameof (CalculatorProcessPerformanceMatrix) };

            var result = IsCaseViewValid(caseView);
            if (!result.IsOk)
            {
                output.Result = result;
                return output;
            }

            // Grouping on the anonymous (performance, conformance) pair yields at most one group
            // per combination, so each later FirstOrDefault lookup picks out exactly that
            // combination or null.
            var groups = caseView.Rows.Select(c => new { c, performance = c.GetValue(PerformanceAttributeName) })
                .Select(a => new { a.c, a.performance, conformaceIssue = a.c.GetValue(ConformanceIssueAttribute) })
                .GroupBy(a => new { performance = a.performance, conformaceIssue = a.conformaceIssue }, a => a.c)
                .Select(grp => new
                    {conformaceIssue = grp.Key.conformaceIssue, performance = grp.Key.performance, RecordCount = grp.Count(), GroupRows = grp.ToArray()})
                .ToArray();

            // Columns are added as ConformanceIssue, then a percentage, count and sub-view triple
            // for Extreme, Slow, Fast and Normal in that order, which is the column order
            // consumers see.
            var dataTable = new DataTable();

            dataTable.Columns.Add(ConformanceIssue, typeof (bool));

            // Extreme
            dataTable.Columns.Add(Extreme, typeof (double));
            dataTable.Columns.Add("Extreme_Count", typeof(int));

            // The object column holds a SuperCaseView of the rows behind a cell so they can be
            // opened later; the Hidden extended property marks it as not meant for display.
            var colcaseViewExtreme = new DataColumn()
            {
                ColumnName = "Extreme_CaseView",
                DataType = typeof (object),
                Caption = "Extreme CaseView"
            };
            colcaseViewExtreme.ExtendedProperties.Add("Hidden", true);
            dataTable.Columns.Add(colcaseViewExtreme);

            // Slow
            dataTable.Columns.Add(Slow, typeof (double));
            dataTable.Columns.Add("Slow_Count", typeof(int));

            var colcaseViewSlow = new DataColumn()
            {
                ColumnName = "Slow_CaseView",
                DataType = typeof(object),
                Caption = "Slow CaseView"
            };
            colcaseViewSlow.ExtendedProperties.Add("Hidden", true);
            dataTable.Columns.Add(colcaseViewSlow);

            // Fast
            dataTable.Columns.Add(Fast, typeof (double));
            dataTable.Columns.Add("Fast_Count", typeof(int));

            var colcaseViewFast = new DataColumn()
            {
                ColumnName = "Fast_CaseView",
                DataType = typeof(object),
                Caption = "Fast CaseView"
            };
            colcaseViewFast.ExtendedProperties.Add("Hidden", true);
            dataTable.Columns.Add(colcaseViewFast);  
            
            // Normal
            dataTable.Columns.Add(Normal, typeof (double));
            dataTable.Columns.Add("Normal_Count", typeof(int));

            var colcaseViewNormal = new DataColumn()
            {
                ColumnName = "Normal_CaseView",
                DataType = typeof(object),
                Caption = "Normal CaseView"
            };
            colcaseViewNormal.ExtendedProperties.Add("Hidden", true);
            dataTable.Columns.Add(colcaseViewNormal);

            // Conformance issue False (Group)
            var rowCaseNoConformanaIssue = dataTable.NewRow();
            rowCaseNoConformanaIssue[ConformanceIssue] = false;

            // Only groups whose conformance value equals false or true count toward the total, so
            // rows with any other value there drop out of every cell. Groups with other
            // performance labels, such as Negative, are still counted. Example: 3 false+Fast, 2
            // true+Slow and 5 false+Negative rows give a total of 10, Fast 0.3 on the false row,
            // Slow 0.2 on the true row, and 0 elsewhere, so the eight cells need not add up to 1.
            var totalCount =
                groups.Where(p => p.conformaceIssue == false).Sum(p => p.RecordCount) +
                groups.Where(p => p.conformaceIssue == true).Sum(p => p.RecordCount);

            // Everything False+Extreme
            var grp = groups
                .Where(p => p.conformaceIssue == false)
                .Where(p => p.performance == Extreme)
                .FirstOrDefault();

            // A missing combination is written as a zero percentage, a zero count and a null
            // sub-view instead of leaving the cell as DBNull.
            if (grp == null)
            {
                rowCaseNoConformanaIssue[Extreme] = 0;
                rowCaseNoConformanaIssue["Extreme_Count"] = 0;
                rowCaseNoConformanaIssue["Extreme_CaseView"] = null;
            }
            else
            {
                rowCaseNoConformanaIssue[Extreme] = CalculatePercent(grp.RecordCount, totalCount);
                rowCaseNoConformanaIssue["Extreme_Count"] = grp.RecordCount;
                // The sub-view reuses the source case table and the grouped row array, so it shows
                // just the rows counted in this cell.
                rowCaseNoConformanaIssue["Extreme_CaseView"] = new SuperCaseView(caseView.CaseTable, grp.GroupRows);
            }

            // Everything False+Slow
            var grp1 = groups
                .Where(p => p.conformaceIssue == false)
                .Where(p => p.performance == Slow)
                .FirstOrDefault();
            if (grp1 == null)
            {
                rowCaseNoConformanaIssue[Slow] = 0;
                rowCaseNoConformanaIssue["Slow_Count"] = 0;
                rowCaseNoConformanaIssue["Slow_CaseView"] = null;
            }
            else
            {
                rowCaseNoConformanaIssue[Slow] = CalculatePercent(grp1.RecordCount, totalCount);
                rowCaseNoConformanaIssue["Slow_Count"] = grp1.RecordCount;
                rowCaseNoConformanaIssue["Slow_CaseView"] = new SuperCaseView(caseView.CaseTable, grp1.GroupRows);
            }


            // Everything False+Fast
            var grp2 = groups
                .Where(p => p.conformaceIssue == false)
                .Where(p => p.performance == Fast)
                .FirstOrDefault();

            if (grp2 == null)
            {
                rowCaseNoConformanaIssue[Fast] = 0;
                rowCaseNoConformanaIssue["Fast_Count"] = 0;
                rowCaseNoConformanaIssue["Fast_CaseView"] = null;
            }
            else
            {
                rowCaseNoConformanaIssue[Fast] = CalculatePercent(grp2.RecordCount, totalCount);
                rowCaseNoConformanaIssue["Fast_Count"] = grp2.RecordCount;
                rowCaseNoConformanaIssue["Fast_CaseView"] = new SuperCaseView(caseView.CaseTable, grp2.GroupRows);
            }

            // Everything False+Normal
            var grp3 = groups
                .Where(p => p.conformaceIssue == false)
                .Where(p => p.performance == Normal)
                .FirstOrDefault();

            if (grp3 == null)
            {
                rowCaseNoConformanaIssue[Normal] = 0;
                rowCaseNoConformanaIssue["Normal_Count"] = 0;
                rowCaseNoConformanaIssue["Normal_CaseView"] = null;
            }
            else
            {
                rowCaseNoConformanaIssue[Normal] = CalculatePercent(grp3.RecordCount, totalCount);
                rowCaseNoConformanaIssue["Normal_Count"] = grp3.RecordCount;
                rowCaseNoConformanaIssue["Normal_CaseView"] = new SuperCaseView(caseView.CaseTable, grp3.GroupRows);
            }

            // The false row is added before the true row is built, so row index 0 is always the
            // no-issue row and index 1 the issue row.
            dataTable.Rows.Add(rowCaseNoConformanaIssue);

            // The true row repeats the same four lookups as the false row, matching on conformance
            // value true instead of false.
            var rowCaseConformanaIssue = dataTable.NewRow();
            rowCaseConformanaIssue[ConformanceIssue] = true;
            // Everything True+Extreme
            var grpCaseConformanceExtreme = groups
                .Where(p => p.conformaceIssue == true)
                .Where(p => p.performance == Extreme)
                .FirstOrDefault();

            if (grpCaseConformanceExtreme == null)
            {
                rowCaseConformanaIssue[Extreme] = 0;
                rowCaseConformanaIssue["Extreme_Count"] = 0;
                rowCaseConformanaIssue["Extreme_CaseView"] = null;
            }
            else
            {
                rowCaseConformanaIssue[Extreme] = CalculatePercent(grpCaseConformanceExtreme.RecordCount, totalCount);
                rowCaseConformanaIssue["Extreme_Count"] = grpCaseConformanceExtreme.RecordCount;
                rowCaseConformanaIssue["Extreme_CaseView"] = new SuperCaseView(caseView.CaseTable, grpCaseConformanceExtreme.GroupRows);
            }

            // Everything True+Slow
            var grpCaseConformanceSlow = groups
                .Where(p => p.conformaceIssue == true)
                .Where(p => p.performance == Slow)
                .FirstOrDefault();
            if (grpCaseConformanceSlow == null)
            {
                rowCaseConformanaIssue[Slow] = 0;
                rowCaseConformanaIssue["Slow_Count"] = 0;
                rowCaseConformanaIssue["Slow_CaseView"] = null;
            }
            else
            {
                rowCaseConformanaIssue[Slow] = CalculatePercent(grpCaseConformanceSlow.RecordCount, totalCount);
                rowCaseConformanaIssue["Slow_Count"] = grpCaseConformanceSlow.RecordCount;
                rowCaseConformanaIssue["Slow_CaseView"] = new SuperCaseView(caseView.CaseTable, grpCaseConformanceSlow.GroupRows);
            }


            // Everything True+Fast
            var grpCaseConformanceFast = groups
                .Where(p => p.conformaceIssue == true)
                .Where(p => p.performance == Fast)
                .FirstOrDefault();

            if (grpCaseConformanceFast == null)
            {
                rowCaseConformanaIssue[Fast] = 0;
                rowCaseConformanaIssue["Fast_Count"] = 0;
                rowCaseConformanaIssue["Fast_CaseView"] = null;
            }
            else
            {
                rowCaseConformanaIssue[Fast] = CalculatePercent(grpCaseConformanceFast.RecordCount, totalCount);
                rowCaseConformanaIssue["Fast_Count"] = grpCaseConformanceFast.RecordCount;
                rowCaseConformanaIssue["Fast_CaseView"] = new SuperCaseView(caseView.CaseTable, grpCaseConformanceFast.GroupRows);
            }

            // Everything True+Normal
            var grpCaseConformanceNormal = groups
                .Where(p => p.conformaceIssue == true)
                .Where(p => p.performance == Normal)
                .FirstOrDefault();

            if (grpCaseConformanceNormal == null)
            {
                rowCaseConformanaIssue[Normal] = 0;
                rowCaseConformanaIssue["Normal_Count"] = 0;
                rowCaseConformanaIssue["Normal_CaseView"] = null;
            }
            else
            {
                rowCaseConformanaIssue[Normal] = CalculatePercent(grpCaseConformanceNormal.RecordCount, totalCount);
                rowCaseConformanaIssue["Normal_Count"] = grpCaseConformanceNormal.RecordCount;
                rowCaseConformanaIssue["Normal_CaseView"] = new SuperCaseView(caseView.CaseTable, grpCaseConformanceNormal.GroupRows);
            }

            dataTable.Rows.Add(rowCaseConformanaIssue);

            // Progress is reported once, as 100, after the table is complete; any exception thrown
            // by a handler is logged and swallowed so the finished output is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            output.Tables = new DataTable[] { dataTable };
            return output;
        }

        /// <summary>
        /// Returns a fraction between 0 and 1, not a value scaled to 100. It is only reached when a
        /// matching group exists, so totalCount is at least that group's count and at least 1, and
        /// the division never has a zero divisor.
        /// </summary>
        private static double CalculatePercent(int grpCount, int totalCount)
        {
            return (double) grpCount/ (double)totalCount;
        }

        /// <summary>
        /// Any visible boolean column qualifies as a conformance input; the row values themselves
        /// are not examined.
        /// </summary>
        public static string[] GetValidConformanceColumnNames(SuperCaseView caseView)
        {
            return
                caseView.CaseTable.ColumnList.Where(
                    column => column.DataType == TypeEnum.Boolean && !column.Hidden)
                    .Select(column => column.ColumnName)
                    .ToArray();
        }

        /// <summary>
        /// Applies the same filter as GetValidConformanceColumnNames but returns the column
        /// objects, so both lists stay in step.
        /// </summary>
        public static SuperColumn[] GetValidConformanceSupesColumns(SuperCaseView caseView)
        {
            return
                caseView.CaseTable.ColumnList.Where(
                    column => column.DataType == TypeEnum.Boolean && !column.Hidden)
                    .ToArray();
        }

        /// <summary>
        /// Candidates are visible string columns other than the case ID column; each one is then
        /// scanned row by row through ValidatePerformanceColumnSelection, so the cost grows with
        /// columns times rows.
        /// </summary>
        public static string[] GetValidPerformanceColumnNames(SuperCaseView caseView)
        {
            var columnNames =
                caseView.CaseTable.ColumnList.Where(
                    column =>
                        column.DataType == TypeEnum.String && !column.Hidden &&
                        column.ColumnName != caseView.CaseTable.CaseIdColumnName)
                    .Select(column => column.ColumnName)
                    .ToArray();
            var validColumnNames = new List<string>();
            foreach (var columnName in columnNames)
            {
                if (ValidatePerformanceColumnSelection(caseView, columnName))
                {
                    validColumnNames.Add(columnName);
                }
            }

            return validColumnNames.ToArray();
        }

        /// <summary>
        /// Uses the same candidate filter and row check as GetValidPerformanceColumnNames,
        /// returning the column objects in the same order.
        /// </summary>
        public static SuperColumn[] GetValidPerformanceSuperColumns(SuperCaseView caseView)
        {
            var superColumns =
                caseView.CaseTable.ColumnList.Where(
                    column =>
                        column.DataType == TypeEnum.String && !column.Hidden &&
                        column.ColumnName != caseView.CaseTable.CaseIdColumnName)
                    .ToArray();
            var validSuperColumns = new List<SuperColumn>();
            foreach (var superColumn in superColumns)
            {
                if (ValidatePerformanceColumnSelection(caseView, superColumn.ColumnName))
                {
                    validSuperColumns.Add(superColumn);
                }
            }

            return validSuperColumns.ToArray();
        }

        /// <summary>
        /// A column is accepted only if every non-null string value is one of the five allowed
        /// labels and at least one such value exists. Values that are not strings become null
        /// through the as cast and are ignored. Example: Fast, null, Slow passes; Fast, Medium
        /// fails; a column of only nulls fails because nothing valid is found.
        /// </summary>
        public static bool ValidatePerformanceColumnSelection(SuperCaseView caseView, string columnName)
        {
            if (columnName == null) return false;
            // Negative is allowed here even though Calculate gives it no column of its own.
            var validNames = new[] { Negative, Fast, Slow, Extreme, Normal };
            var invalid =
                    caseView.Rows.Select(c => new {c, value = c.GetValue(columnName) as string})
                        .Where(a => a.value != null && !validNames.Contains(a.value))
                        .Select(a => a.c)
                        .Any();

            if (invalid)
                return false;

            // This second pass over the rows runs only when the first found no invalid value, so
            // it just needs at least one recognised label.
            var anyValid =
                caseView.Rows.Select(c => new { c, value = c.GetValue(columnName) as string })
                    .Where(a => a.value != null && validNames.Contains(a.value))
                    .Select(a => a.c)
                    .Any();

            return anyValid;
        }

        #region ICalculator

        /// <summary>
        /// Deserializes into a throwaway instance of this class and copies only the two attribute
        /// names, leaving the event subscribers in place. A JSON null leaves both settings
        /// unchanged, and a missing PerformanceAttributeName becomes null, which IsCaseViewValid
        /// then rejects.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var data = JsonConvert.DeserializeObject<CalculatorProcessPerformanceMatrix>(text);
            if (data != null)
            {
                ConformanceIssueAttribute = data.ConformanceIssueAttribute;
                PerformanceAttributeName = data.PerformanceAttributeName;
            }
        }

        /// <summary>
        /// Serializes the whole calculator; LoadSettingsFromText reads back only its two
        /// attribute-name properties.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
