/*
 * Builds a one-column pivot table from a SuperCaseView: each distinct value of a category column
 * becomes a row, and that row holds a case or event count, or a sum, average, median, maximum or
 * minimum of a value column. Calculate first validates the settings with IsCaseViewValid and picks
 * a value column. GetData then collects category/value records, choosing a branch by whether each
 * column comes from the case or the event table; PivotData groups and aggregates them, and
 * CreateTable lays them out with an optional Percent column and an optional Other row for
 * categories beyond MaxCategories. Failed validation yields an empty two-column table that carries
 * the messages. The settings are mutable instance state: PivotData may overwrite
 * TimespanAggregateDurationType, CreateTable may reset MaxCategories, and Calculate reads the
 * duration type only after pivoting.
 */
#pragma warning disable 618

namespace valdetor.Engine.FilterAndCalculator.Calculators.Pivot
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using valdetor.Engine.FilterAndCalculator.Calculator;
    using valdetor.Engine.Helpers;
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Super;
    using valdetor.Engine.SuperMath;
    using valdetor.SuperLogging;

    public class CalculatorPivotOneColumn : CalculatorBase, ICalculator<CalculatorPivotOutput>
    {
        /// <summary>
        /// Positions of the columns in the output table. They hold only because CreateTable adds
        /// Category first, Value second and Percent third, and Percent only when it is added at
        /// all.
        /// </summary>
        private const int CATEGORY_COLUMN = 0;
        private const int VALUE_COLUMN = 1;
        private const int PERCENT_COLUMN = 2;

        /// <summary>
        /// Column whose distinct values become the rows of the pivot table.
        /// </summary>
        public string CategoryColumnName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the function to be applied on each pivoted category.
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.CASE_COUNT;

        /// <summary>
        /// Gets or sets the column storing the value to be analyzed in each pivot category. When Function = EnumPivotColumnFunction.Case_Count or Event_Count, this column is ignored.
        /// </summary>
        public string ValueColumnName { get; set; }

        /// <summary>
        /// Gets or sets the aggregation type that is applied if duration function is being used.
        /// </summary>
        public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Automatic;

        /// <summary>
        /// Gets or sets the scope filter.
        /// </summary>
        public EventSelectionType ActivitySelection { get; set; } = EventSelectionType.OnlyCases;

        /// <summary>
        /// Gets or sets the maximum number of categories permitted. Default max categories = 20.
        /// </summary>
        public int MaxCategories { get; set; } = 20;

        /// <summary>
        /// Gets or sets the order that the categories are to be sorted by.
        /// </summary>
        public Calculator.Advanced.EnumOrdering CategoryOrdering { get; set; }
            = Calculator.Advanced.EnumOrdering.Descending;

        /// <summary>
        /// When true and the value column is a TimeSpan, PivotData overwrites
        /// TimespanAggregateDurationType with a unit picked from the collected values before any
        /// group is aggregated.
        /// </summary>
        public bool AutomaticDurationCalculation { get; set;}

        public string ValueActivityName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the category "Others", which tells the pivot calculator to group the elements outside of the maximum categories as "Others". (By default = false).
        /// </summary>
        public bool CalculateOther { get; set; } = false;
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatorPivotOneColumn"/> class.
        /// Initializes this Pivotcalculator with the specified category and value, and
        /// with the specified pivot function.
        /// </summary>
        /// <param name="categorColumnName">Name of the category.</param>
        /// <param name="function">The aggregate function.</param>
        /// <param name="valueColumnName">Name of the value.</param>
        public CalculatorPivotOneColumn(string categorColumnName, EnumAggregateFunction function, string valueColumnName)
        {
            this.CategoryColumnName = categorColumnName;
            this.Function = function;
            this.ValueColumnName = valueColumnName;
        }

        /// <summary>
        /// Leaves every setting at its default; LoadSettingsFromText has JsonConvert build an
        /// instance this way and then fill its properties.
        /// </summary>
        public CalculatorPivotOneColumn()
        {
        }

        /// <summary>
        /// Raised once, with 100, at the end of a Calculate call that got past validation and
        /// column lookup; the early empty returns raise nothing.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks the category column and then, for functions other than the two counts, the value
        /// column. A column the log lacks yields a warning, while a column that cannot be fetched,
        /// an empty ValueColumnName or an unsupported type yields an error. Each check returns at
        /// the first problem, so at most one message is added.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);

            if (!caseView.Log.HasColumn(CategoryColumnName))
            {
                return result.AddWarningMessage("Column name: " + this.CategoryColumnName + " doesn't exist");
            }

            // HasColumn succeeded, yet GetColumn may still return null; that case is reported as
            // an error rather than a warning.
            var column = caseView.Log.GetColumn(CategoryColumnName);
            if (column == null)
            {
                return result.AddErrorMessage("CalculatorPivotOneColumn - Column not found: " + CategoryColumnName);
            }

            // Category values must be Boolean, DateTime, Int32 or String; every other type falls
            // to the default branch and is rejected.
            switch (column.DataType)
            {
                case TypeEnum.Boolean: break;
                case TypeEnum.DateTime: break;
                case TypeEnum.Int32: break;
                case TypeEnum.String: break;
                default: return result.AddErrorMessage($"CalculatorPivotOneColumn - Not a valid category column type: {column.ColumnName}, Source: {column.Source}");
            }

            // The count functions never read ValueColumnName, so its checks are skipped for them.
            if (Function != EnumAggregateFunction.CASE_COUNT && Function != EnumAggregateFunction.EVENT_COUNT)
            {
                if (string.IsNullOrEmpty(ValueColumnName))
                {
                    return result.AddErrorMessage("ValueColumnName cannot be empty");
                }

                if (!caseView.Log.HasColumn(ValueColumnName))
                {
                    return result.AddWarningMessage("Column name: " + ValueColumnName + " doesn't exist");
                }

                var valueColumn = caseView.Log.GetColumn(ValueColumnName);
                if (valueColumn == null)
                {
                    return result.AddErrorMessage("CalculatorPivotOneColumn - Value column not found: " +
                                                        ValueColumnName);
                }

                // Value columns must be Boolean, Double, Int32 or TimeSpan; DateTime, String and
                // any other type are errors.
                switch (valueColumn.DataType)
                {
                    case TypeEnum.Boolean: break;
                    case TypeEnum.DateTime: return result.AddErrorMessage($"CalculatorPivotOneColumn - Not a valid value column type: {valueColumn.ColumnName}, Source: {valueColumn.Source}");
                    case TypeEnum.Double: break;
                    case TypeEnum.Int32: break;
                    case TypeEnum.String: return result.AddErrorMessage($"CalculatorPivotOneColumn - Not a valid value column type: {valueColumn.ColumnName}, Source: {valueColumn.Source}");
                    case TypeEnum.TimeSpan: break;
                    default: return result.AddErrorMessage($"CalculatorPivotOneColumn - Not a valid value column type: {valueColumn.ColumnName}, Source: {valueColumn.Source}");
                }
            }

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
        /// Runs the steps in this order: validate, choose the value column, GetData, PivotData,
        /// then assemble the output. Any validation or lookup problem returns EmptyReturn with the
        /// messages instead of throwing.
        /// </summary>
        public CalculatorPivotOutput Calculate(SuperCaseView caseView)
        {
            var validResult = this.IsCaseViewValid(caseView);
            if (!validResult.IsOk)
            {
                return this.EmptyReturn(validResult);
            }

            // Looked up again because IsCaseViewValid returns only a result, not the column.
            var categoryColumn = caseView.Log.GetColumn(CategoryColumnName);
            if (categoryColumn == null)
            {
                return this.EmptyReturn(validResult.AddErrorMessage("CalculatorPivotOneColumn - Category column not found: " + CategoryColumnName));
            }

            // For the counts, the value column only steers which GetData branch runs, through its
            // Source, and supplies values that SafeAggregate counts. CASE_COUNT borrows the
            // case-id column and EVENT_COUNT the activity column.
            SuperColumn valueColumn = null;
            if (this.Function == EnumAggregateFunction.CASE_COUNT)
            {
                valueColumn = caseView.Log.GetColumn(caseView.Log.CaseTable.CaseIdColumnName);
            }
            else if (this.Function == EnumAggregateFunction.EVENT_COUNT)
            {
                valueColumn = caseView.Log.GetColumn(caseView.Log.EventTable.ActivityColumnName);
            }
            else
            {
                if (this.ValueColumnName == null)
                {
                    return this.EmptyReturn(validResult.AddErrorMessage("CalculatorPivotOneColumn - ValueColumnName must have a value if function is not Case or Event count"));
                }

                valueColumn = caseView.Log.GetColumn(ValueColumnName);
            }

            if (valueColumn == null)
            {
                return this.EmptyReturn(validResult.AddErrorMessage("CalculatorPivotOneColumn - Value column not found"));
            }

            // GetData must run first because PivotData's automatic unit choice looks at the
            // collected values.
            var data = GetData(categoryColumn, valueColumn, caseView);
            var pivotTable = this.PivotData(categoryColumn, valueColumn, data, caseView);
            // Read after PivotData, so an automatic unit chosen there ends up in the output's
            // DurationType; values that are not TimeSpan report Seconds.
            TimeSpanDurationTypeEnum durationAggregateType = TimeSpanDurationTypeEnum.Seconds;
            if (valueColumn.DataType == TypeEnum.TimeSpan)
                durationAggregateType = this.TimespanAggregateDurationType;
            var result = new CalculatorPivotOutput()
            {
                NumberOfColumns = 1,
                OperatorName = "CalculatorPivotOneColumn",
                Tables = new DataTable[] { pivotTable },
                DurationType = durationAggregateType
            };
            // A subscriber that throws is logged and swallowed, so the computed result is still
            // returned.
            try
            {
                ProgressEvent?.Invoke( 100);
            }
            catch (Exception error)
            {
                valdetor.SuperLogging.Log.Error( error, error.Message ?? "");
            }
            return result;
        }

        /// <summary>
        /// Placeholder output that carries the validation messages in Result, with one table from
        /// CreateEmptyTable and no rows.
        /// </summary>
        private CalculatorPivotOutput EmptyReturn(CalculatorResult result)
        {
            return new CalculatorPivotOutput()
            {
                OperatorName = GetType().Name,
                Result = result,
                NumberOfColumns = 1,
                Tables = new DataTable[] { CreateEmptyTable() },
                DurationType = TimeSpanDurationTypeEnum.Automatic
            };
        }

        /// <summary>
        /// Groups the raw records by category, aggregates each group's values through SafeAggregate
        /// and hands the sorted list to CreateTable. Groups whose category is null are dropped
        /// here. Example: under SUM, records (X,5), (X,7) and (Y,3) give X=12 and Y=3, sorted X
        /// then Y; categories with equal values sort by category ascending.
        /// </summary>
        private DataTable PivotData(SuperColumn categoryColumn, SuperColumn valueColumn, PivotOneColumn[] data,
            SuperCaseView caseView)
        {
            var dt = new DataTable("PivotOneColumn");
            // One unit is chosen for the whole table so that every category uses the same one.
            if (valueColumn.DataType == TypeEnum.TimeSpan && AutomaticDurationCalculation)
                TimespanAggregateDurationType = TimeSpanHelper.BestTimeSpanDurationType(data.Select(c => c.Value).ToArray());
            var list = data.GroupBy(o => o.Category)
                .Select(grp => new PivotOneColumn()
            {
                Category = grp.Key,
                    Value = SafeAggregate(grp.ToArray(), valueColumn)
            })
                .Where(p => p.Category != null && p.Value != null)
                .OrderByDescending(p => p.Value)
                .ThenBy(p => p.Category).ToList();

            return CreateTable(categoryColumn, list, caseView);
        }

        /// <summary>
        /// Produces one PivotOneColumn per record, whose category and value come from the same case
        /// or event. The branch depends on whether the value and category columns come from the
        /// case or the event table. The sequence is built lazily and materialized once by ToArray
        /// at the end.
        /// </summary>
        private PivotOneColumn[] GetData(SuperColumn categoryColumn, SuperColumn valueColumn, SuperCaseView caseView)
        {
            IEnumerable < PivotOneColumn> data = null;
            // Both columns from the case: one record per case row, tagged with its case id.
            if (valueColumn.Source == SourceEnum.Case)
            {
                if (categoryColumn.Source == SourceEnum.Case)
                {
                    data = caseView.Rows
                        .Select(c => new {
                            c,
                            category = c.GetValue(CategoryColumnName)
                        })
                        .Select(a => new {
                            a,
                            value = a.c.GetValue(valueColumn.ColumnName)
                        })
                        .Select(a => new PivotOneColumn()
                        {
                            RecordId = a.a.c.CaseIdString,
                            Category = a.a.category,
                            Value = a.value
                        });
                }
                else
                {
                    // Category from events, value from the case: each event that belongs to a case
                    // yields (case id, event category, case value). Grouping on that triple
                    // collapses repeats, so a case gives one record per distinct category.
                    // Example: case A with event categories X, X and Y gives the records (A,X) and
                    // (A,Y), so A is counted once under X and once under Y.
                    data = caseView.GetAllEvents().Where(e => e.Case != null)
                        .Select(e => new {
                            e, category = CategoryColumnName != null ? e.GetValue(CategoryColumnName) : null
                        })
                        .Select(a => new {
                            a,
                            value = a.e.Case != null && valueColumn.ColumnName != null ? a.e.Case.GetValue(valueColumn.ColumnName) : null
                        })
                        .Select(a => new
                        {
                            recordId = a.a.e.Case != null ? a.a.e.Case.CaseIdString : string.Empty,
                            a.a.category,
                            a.value,
                            a.a.e
                        })
                        .GroupBy(a => new
                        {
                            a.recordId,
                            a.category,
                            a.value,
                        })
                        .Select(grp => new PivotOneColumn()
                        {
                            RecordId = grp.Key.recordId,
                            Category = grp.Key.category,
                            Value = grp.Key.value
                        });
                }
            }
            else
            {
                // Category from the case, value from events: one record per event that has a case,
                // so a case with three events contributes three values to its category.
                if (categoryColumn.Source == SourceEnum.Case)
                {
                    data = caseView.GetAllEvents()
                        .Where(e => e.Case != null)
                        .Select(e => new {e, category = e.Case != null && CategoryColumnName != null ? e.Case.GetValue(CategoryColumnName) : null })
                        .Select(a => new {a, value = valueColumn.ColumnName != null ? a.e.GetValue(valueColumn.ColumnName) : null })
                        .Select(a => new PivotOneColumn()
                        {
                            Category = a.a.category,
                            Value = a.value
                        });
                }
                else
                {
                    // Both columns from events: one record per event, including events whose Case
                    // is null, since no filter is applied here.
                    data = caseView.GetAllEvents()
                        .Select(e => new {e, category = e.GetValue(CategoryColumnName) })
                        .Select(a => new {a, value = a.e.GetValue(valueColumn.ColumnName) })
                        .Select(a => new PivotOneColumn()
                        {
                            Category = a.a.category,
                            Value = a.value
                        });

                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Alternative aggregation for a category taken from the case table. It computes the
        /// grouped values straight from case rows or events instead of going through GetData. Null
        /// category keys are kept as groups here; CreateTable then leaves their category cell
        /// empty.
        /// </summary>
        private DataTable CaseColumn(SuperCaseView caseView, SuperColumn column, SuperColumn valueColumn)
        {
            IEnumerable<PivotOneColumn> data = null;

            switch (Function)
            {
                // Counts case rows per category value.
                case EnumAggregateFunction.CASE_COUNT:
                    data = caseView.Rows.GroupBy(c => c.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Count()
                        });
                    break;
                case EnumAggregateFunction.EVENT_COUNT:
                    // Counts events per category of their owning case; events without a case, or
                    // whose case has a null category, are skipped.
                    data = caseView.GetAllEvents().Where(e => e.Case != null && CategoryColumnName != null && e.Case.GetValue(CategoryColumnName) != null)
                        .GroupBy( e => e.Case != null && CategoryColumnName != null ?
                            e.Case.GetValue(CategoryColumnName)
                            : null)
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Count()
                        });
                    break;
                case EnumAggregateFunction.SUM:
                case EnumAggregateFunction.AVERAGE:
                case EnumAggregateFunction.MAX:
                case EnumAggregateFunction.MIN:
                case EnumAggregateFunction.MEDIAN:
                    // A case-sourced value drops cases whose value is null. An event-sourced value
                    // groups each event with a non-null value under its case's category.
                    // SafeAggregate picks the case-row or event-row overload from the element type
                    // of the group.
                    if (valueColumn.Source == SourceEnum.Case)
                    {
                        data = caseView.Rows.Where(c => c.GetValue(ValueColumnName) != null)
                            .GroupBy(c => c.GetValue(this.CategoryColumnName))
                            .Select(grp => new PivotOneColumn()
                            {
                                Category = grp.Key,
                                Value = SafeAggregate(grp.ToArray(), valueColumn)
                            });
                    }
                    else
                    {
                        data = caseView.GetAllEvents().Where(e => e.Case != null && e.GetValue(this.ValueColumnName) != null)
                            .GroupBy(e =>
                                e.Case != null && CategoryColumnName != null ?
                                e.Case.GetValue(CategoryColumnName)
                                : null)
                            .Select(grp => new PivotOneColumn()
                            {
                                Category = grp.Key,
                                Value = SafeAggregate(grp.ToArray(), valueColumn)
                            });
                    }
                    break;
            }

            // Any Function not covered above leaves data null and is reported as an
            // ArgumentException.
            if (data == null)
            {
                throw new System.ArgumentException($"CalculatorPivotOneColumn - unknown Function: {this.Function}");
            }

            return this.CreateTable(column, data.ToList(), caseView);
        }

        /// <summary>
        /// These three adapters read the value column from case rows, event rows or collected
        /// records and pass the raw objects to the object[] overload, so all aggregation goes
        /// through one place.
        /// </summary>
        private double SafeAggregate(SuperCaseRow[] superCaseRows, SuperColumn valueColumn)
        {
            var data = superCaseRows.Select(c => c.GetValue(valueColumn.ColumnName));
            return SafeAggregate(data.ToArray(), valueColumn);
        }

        private double SafeAggregate(SuperEventRow[] superEventRows, SuperColumn valueColumn)
        {
            var data = superEventRows.Select(c => c.GetValue(valueColumn.ColumnName));
            return SafeAggregate(data.ToArray(), valueColumn);
        }

        private double SafeAggregate(PivotOneColumn[] dataArray, SuperColumn valueColumn)
        {
            var data = dataArray.Select(c => c.Value);
            return SafeAggregate(data.ToArray(), valueColumn);
        }

        /// <summary>
        /// For the count functions, only the number of values matters, so null values still count.
        /// Otherwise, the values are aggregated in the current TimespanAggregateDurationType.
        /// </summary>
        private double SafeAggregate(object[] values, SuperColumn valueColumn)
        {
            if (Function == EnumAggregateFunction.CASE_COUNT || Function == EnumAggregateFunction.EVENT_COUNT)
                return( values.Length );

            // Hands the raw values, the value column's type, the function and the duration unit to
            // AggregateHelper.SafeAggregate; the unit matters for TimeSpan values.
            return AggregateHelper.SafeAggregate(values, valueColumn.DataType, Function, TimespanAggregateDurationType);
        }

        /// <summary>
        /// Alternative aggregation for a category taken from each event. The SUM, AVERAGE, MIN and
        /// MAX branches unbox every value with a (double) cast, so they need values stored as
        /// double. MEDIAN has no branch and reaches the ArgumentException below.
        /// </summary>
        private DataTable EventColumn(SuperCaseView caseView, SuperColumn column, SuperColumn valueColumn)
        {
            IEnumerable<PivotOneColumn> data = null;
            switch (Function)
            {
                // Takes each case's distinct event categories and then counts cases per category.
                // A case with events in X, X and Y adds one to X and one to Y.
                case EnumAggregateFunction.CASE_COUNT:
                data = caseView.Rows
                    .SelectMany(p => p.Events.Select(a => a.GetValue(this.CategoryColumnName)).Distinct())
                    .GroupBy(d => d)
                    .Select(grp => new PivotOneColumn
                    {
                        Category = grp.Key,
                        Value = grp.Count()
                    });
                break;
                // Without Distinct, every event adds one to its category, so the same case with
                // events in X, X and Y adds two to X.
                case EnumAggregateFunction.EVENT_COUNT:
                data = caseView.Rows
                    .SelectMany(p => p.Events.Select(a => a.GetValue(this.CategoryColumnName)))
                    .GroupBy(d => d)
                    .Select(grp => new PivotOneColumn
                    {
                        Category = grp.Key,
                        Value = grp.Count()
                    });
                break;
                case EnumAggregateFunction.SUM:
                // A case-sourced value is repeated once per event of the case. A case with value
                // 10 and three events in category X adds 30 to X's sum.
                if (valueColumn.Source == SourceEnum.Case)
                {
                    data = caseView.GetAllEvents().Where(e => e.Case != null && e.Case.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Sum(p => p.Case == null ? 0 : (double) p.Case.GetValue(this.ValueColumnName))
                        });
                }
                else
                {
                    data = caseView.GetAllEvents().Where(e => e.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Sum(p => (double)p.GetValue(this.ValueColumnName))
                        });

                }
                break;
                case EnumAggregateFunction.AVERAGE:
                if (valueColumn.Source == SourceEnum.Case)
                {
                    // The average runs over events, so each case is weighted by its number of
                    // events in the category.
                    data = caseView.GetAllEvents().Where(e => e.Case != null && e.Case.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Average(p => p.Case == null ? 0 : (double)p.Case.GetValue(this.ValueColumnName))
                        });
                }
                else
                {
                    data = caseView.GetAllEvents().Where(e => e.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Average(p => (double)p.GetValue(this.ValueColumnName))
                        });
                }
                break;
                case EnumAggregateFunction.MIN:
                if (valueColumn.Source == SourceEnum.Case)
                {
                    data = caseView.GetAllEvents().Where(e => e.Case != null && e.Case.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Min(p => p.Case == null ? 0 : (double)p.Case.GetValue(this.ValueColumnName))
                        });
                }
                else
                {
                    data = caseView.GetAllEvents().Where(e => e.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Min(p => (double)p.GetValue(this.ValueColumnName))
                        });
                }
                break;
                case EnumAggregateFunction.MAX:
                if (valueColumn.Source == SourceEnum.Case)
                {
                    data = caseView.GetAllEvents()
                        .Where(e => e.Case != null && e.Case.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Max(p => p.Case == null ? 0 : (double)p.Case.GetValue(this.ValueColumnName))
                        });
                }
                else
                {
                    data = caseView.GetAllEvents().Where(e => e.GetValue(this.ValueColumnName) != null)
                        .GroupBy(e => e.GetValue(this.CategoryColumnName))
                        .Select(grp => new PivotOneColumn()
                        {
                            Category = grp.Key,
                            Value = grp.Max(p => (double)p.GetValue(this.ValueColumnName))
                        });
                }
                break;
            }

            if (data == null)
            {
                throw new System.ArgumentException($"CalculatorPivotOneColumn - unknown Function: {this.Function}");
            }

            return CreateTable(column, data.ToList(), caseView);
        }

        /// <summary>
        /// Layout returned when validation fails: Category as string and Value as int captioned
        /// Case Count, whatever Function is set.
        /// </summary>
        private static DataTable CreateEmptyTable()
        {
            var dataTable = new DataTable();
            AddColumn(dataTable, "Category", typeof(string), "Category");
            AddColumn(dataTable, "Value", typeof(int), "Case Count");
            return dataTable;
        }

        /// <summary>
        /// Decides whether a Percent column is added: only for the two counts, or for SUM when the
        /// column passed in (the category column, from CreateTable) comes from the case table. A
        /// zero denominator always refuses, and so does any nonzero row value whose sign differs
        /// from the denominator. Example: a denominator of 40 with row values 30 and -5 gives
        /// false.
        /// </summary>
        private bool ShouldPercentBeCalculated(SuperColumn column, DataTable dataTable, double denominator)
        {
            if (denominator == 0.0)
            {
                return false;
            }

            bool calcPercent = false;
            if (Function == EnumAggregateFunction.CASE_COUNT || Function == EnumAggregateFunction.EVENT_COUNT)
            {
                calcPercent = true;
            }

            if (Function == EnumAggregateFunction.SUM && column != null && column.Source == SourceEnum.Case)
                calcPercent = true;

            if (calcPercent)
            {
                foreach (DataRow dataPoint in dataTable.Rows)
                {
                    if (dataPoint[VALUE_COLUMN] != DBNull.Value)
                    {
                        var value = Convert.ToDouble(dataPoint[VALUE_COLUMN]);
                        if (value != 0.0 && Math.Sign(value) != Math.Sign(denominator))
                        {
                            return false;
                        }
                    }
                }
            }

            return calcPercent;
        }

        /// <summary>
        /// Lays out the final table: a Category column typed after the category column, a Value
        /// column typed and captioned by Function, and at most MaxCategories rows in the chosen
        /// order. An optional Percent column and an optional Other row follow.
        /// </summary>
        private DataTable CreateTable(SuperColumn column, List<PivotOneColumn> list, SuperCaseView caseView)
        {
            var dataTable = new DataTable("Breakdown");
            AddColumn(dataTable, "Category", TypeHelper.GetType(column.DataType), column.DisplayName ?? string.Empty);

            switch (Function)
            {
                case EnumAggregateFunction.CASE_COUNT:
                    AddColumn(dataTable, "Value", typeof(int), "Case Count");
                    break;
                case EnumAggregateFunction.EVENT_COUNT:
                    AddColumn(dataTable, "Value", typeof(int), "Event Count");
                    break;
                case EnumAggregateFunction.SUM:
                    AddColumn(dataTable, "Value", typeof(double), "Sum");
                    break;
                case EnumAggregateFunction.AVERAGE:
                    AddColumn(dataTable, "Value", typeof(double), "Average");
                    break;
                case EnumAggregateFunction.MEDIAN:
                    AddColumn(dataTable, "Value", typeof(double), "Median");
                    break;
                case EnumAggregateFunction.MAX:
                    AddColumn(dataTable, "Value", typeof(double), "Max");
                    break;
                case EnumAggregateFunction.MIN:
                    AddColumn(dataTable, "Value", typeof(double), "Min");
                    break;
            }

            // A non-positive limit is replaced by 20 on the property itself, so the change
            // persists across later calls.
            if (this.MaxCategories <= 0)
            {
                this.MaxCategories = 20;
            }

            IOrderedEnumerable<PivotOneColumn> primaryOrderedList;
            // Only the value decides the order here. With Ascending, the smallest values come
            // first, so the smallest categories are the ones kept as rows.
            if (CategoryOrdering == Calculator.Advanced.EnumOrdering.Ascending)
            {
                primaryOrderedList = list.OrderBy(p => p.Value);
            }
            else
            {
                primaryOrderedList = list.OrderByDescending(p => p.Value);
            }
            // Denominator for percentages: all case rows for CASE_COUNT and all events for
            // EVENT_COUNT. Categories beyond MaxCategories, and those dropped for a null category,
            // therefore still count. It stays 0 for every function other than the two counts and
            // SUM.
            var countSum = 0.0;
            if (Function == EnumAggregateFunction.CASE_COUNT)
            {
                countSum = caseView.Rows.Count;
            }
            else if (Function == EnumAggregateFunction.EVENT_COUNT)
            {
                countSum = caseView.GetEventCount();
            }

            // For SUM the denominator is the total over every category in the list, not only the
            // displayed ones. Example: sums 50, 30 and 20 with MaxCategories 2 give rows 50 and
            // 30, with percents 0.5 and 0.3.
            if (Function == EnumAggregateFunction.SUM)
            {
                if (dataTable.Columns[VALUE_COLUMN].DataType == typeof(TimeSpan))
                {
                    countSum = primaryOrderedList.Where(r => r.Value != null).Select(r => ((TimeSpan) r.Value).TotalHours).Sum();
                }
                else
                {
                    countSum = primaryOrderedList.Where(r => r.Value != null).Select(r => (double) r.Value).Sum();
                }
            }

            var otherValues = new List<double>();
            var categoryCount = 0;
            // The list is ordered only by value here, but LINQ ordering is stable, so categories
            // with equal values keep the ascending-category order set in PivotData. The first
            // MaxCategories items become rows; every later item with a non-null value goes into
            // otherValues for the "Other" row.
            foreach (var data in primaryOrderedList)
            {
                if (categoryCount < this.MaxCategories)
                {
                    var row = dataTable.NewRow();
                    if (data.Category != null)
                    {
                        row[CATEGORY_COLUMN] = data.Category;
                    }
                    // Count values may arrive as boxed doubles from SafeAggregate or as ints from
                    // grp.Count(); Convert.ToInt32 accepts both for the int column.
                    if (dataTable.Columns[VALUE_COLUMN].DataType == typeof (int))
                    {
                        if (data.Value == null)
                        {
                            row[VALUE_COLUMN] = DBNull.Value;
                        }
                        else
                        {
                            row[VALUE_COLUMN] = Convert.ToInt32(data.Value);
                        }
                    }
                    else if (dataTable.Columns[VALUE_COLUMN].DataType == typeof(TimeSpan))
                    {
                        if (data.Value == null)
                        {
                            row[VALUE_COLUMN] = DBNull.Value;
                        }
                        else
                        {
                            row[VALUE_COLUMN] = ((TimeSpan)data.Value).TotalHours;
                        }
                    }
                    else
                    {
                        if (data.Value == null)
                        {
                            row[VALUE_COLUMN] = DBNull.Value;
                        }
                        else
                        {
                            // The (double) unboxing needs the stored value to be a double, which
                            // is what SafeAggregate and the double-cast aggregates return.
                            row[VALUE_COLUMN] = (double)data.Value;
                        }
                    }

                    dataTable.Rows.Add(row);
                }
                else if (data.Value != null)
                {
                    otherValues.Add((double)data.Value);
                }

                categoryCount++;
            }

            // Percent is decided only after the rows exist, because ShouldPercentBeCalculated
            // checks the signs of the displayed values.
            if (ShouldPercentBeCalculated(column, dataTable, countSum))
            {
                AddColumn(dataTable, "Percent", typeof(double), "Percent");
            }

            // A third column exists only when Percent was just added. Rows with a null value keep
            // an empty percent cell.
            if (dataTable.Columns.Count == 3)
            {
                foreach (DataRow tableRow in dataTable.Rows)
                {
                    if (tableRow[VALUE_COLUMN] != DBNull.Value)
                    {
                        var value = Convert.ToDouble(tableRow[VALUE_COLUMN]);
                        tableRow[PERCENT_COLUMN] = CalculatePercent(value, countSum);
                    }
                }
            }

            // The Other row is added after the percentages are filled, so its percent cell stays
            // empty. Counts and SUM add up the overflow values, while AVERAGE, MEDIAN, MAX and MIN
            // work on the per-category results, so AVERAGE here is a mean of category averages.
            // Example: counts 50, 30, 15 and 5 with MaxCategories 2 give rows 50, 30 and Other 20.
            if (this.CalculateOther && otherValues.Count > 0)
            {
                var dataRow = dataTable.NewRow();
                dataRow[CATEGORY_COLUMN] = "Other";
                switch (this.Function)
                {
                    case EnumAggregateFunction.CASE_COUNT:
                        dataRow[VALUE_COLUMN] = otherValues.Sum();
                        break;
                    case EnumAggregateFunction.EVENT_COUNT:
                        dataRow[VALUE_COLUMN] = otherValues.Sum();
                        break;
                    case EnumAggregateFunction.SUM:
                        dataRow[VALUE_COLUMN] = otherValues.Sum();
                        break;
                    case EnumAggregateFunction.AVERAGE:
                        dataRow[VALUE_COLUMN] = otherValues.Average();
                        break;
                    case EnumAggregateFunction.MEDIAN:
                        dataRow[VALUE_COLUMN] = SuperStatistics.Median(otherValues);
                        break;
                    case EnumAggregateFunction.MAX:
                        dataRow[VALUE_COLUMN] = otherValues.Max();
                        break;
                    case EnumAggregateFunction.MIN:
                        dataRow[VALUE_COLUMN] = otherValues.Min();
                        break;
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Returns a fraction, not a percentage: 30 of 120 gives 0.25. Zero values, and values
        /// whose sign differs from the sum, give 0.
        /// </summary>
        private static double CalculatePercent(double value, double valueSum)
        {
            if (value == 0.0)
            {
                return 0.0;
            }

            if (Math.Sign(value) != Math.Sign(valueSum))
            {
                return 0.0;
            }

            return value / valueSum;
        }

        /// <summary>
        /// The fixed ColumnName keeps the index constants valid, while Caption carries the text
        /// shown to users.
        /// </summary>
        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            dataTable.Columns.Add(columnName, type).Caption = displayName;
        }

        /// <summary>
        /// Delegates to ValdetorJson; LoadSettingsFromText reads such text back with
        /// Newtonsoft.Json.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject( this);
        }

        /// <summary>
        /// Deserializes into a temporary instance and copies eight settings onto this one, so the
        /// current object and its ProgressEvent subscribers stay in place; ActivitySelection and
        /// ValueActivityName keep their current values. Text that deserializes to null, such as the
        /// JSON literal null, raises ArgumentException.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var calc = Newtonsoft.Json.JsonConvert.DeserializeObject<CalculatorPivotOneColumn>(text);
            if (calc == null)
            {
                throw new ArgumentException("Failed to deserialize CalculatorPivotOneColumn settings");
            }

            this.CategoryColumnName = calc.CategoryColumnName;
            this.ValueColumnName = calc.ValueColumnName;
            this.Function = calc.Function;
            this.CalculateOther = calc.CalculateOther;
            this.MaxCategories = calc.MaxCategories;
            this.CategoryOrdering = calc.CategoryOrdering;
            this.TimespanAggregateDurationType = calc.TimespanAggregateDurationType;
            this.AutomaticDurationCalculation = calc.AutomaticDurationCalculation;
        }

        /// <summary>
        /// Lists visible columns whose types IsCaseViewValid accepts for a category, leaving out
        /// the case-id column.
        /// </summary>
        public static string[] GetValidCategoryColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where( column =>
            {
                if (column.DataType == TypeEnum.Boolean ||
                    column.DataType == TypeEnum.DateTime ||
                    column.DataType == TypeEnum.String ||
                    column.DataType == TypeEnum.Int32)
                {
                    if (!column.Hidden)
                    {
                        return column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName;
                    }
                }

                return false;
            }).Select(column => column.ColumnName).ToArray();
        }

        /// <summary>
        /// Lists visible Double, Int32, TimeSpan, Boolean and DateTime columns by name; the case-id
        /// column is not excluded here.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            return caseView.Log.GetAllColumns().Where( column =>
            {
                return ((column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32  || column.DataType == TypeEnum.TimeSpan || column.DataType == TypeEnum.Boolean || column.DataType == TypeEnum.DateTime)
                        && (column.Hidden == false));
            }).Select(column => column.ColumnName).ToArray();
        }
    }
}
