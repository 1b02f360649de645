using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
  /// <summary>
  /// Operator to group the cases by a selected column and generate a value that is set for all of the cases in the group.
  /// </summary>
  /// <remarks>
  /// This operator works by analyzing each case by viewing the value of the group by column.
  /// This operator generates a list of recognized values that are found by viewing the set of these values, discarding duplicates.
  /// Each group is then processed and a new column is added, that is calculated by using a mathematical function that is applied to the group.
  /// The value is added to all of the cases in the group.
  /// Group functions: SUM, MEAN, MEDIAN, NOT-NONE-COUNT, NONE-COUNT, MAX and MIN.
  /// 
  /// This operator ignores NONE values in the selected column.
  /// </remarks>
  public class OperatorSetGroupValue : IEnrichmentOperator
  {
    /// <summary>
    /// Name of the operator.
    /// </summary>
    [JsonIgnore]
    public String OperatorName { get { return GetType().Name; } }

    /// <summary>
    /// The name of the attribute to analyze to determine the group to set the value for.
    /// </summary>
    public String GroupByColumnName { get; set; }

    /// <summary>
    /// The math function that is to be applied to all of the values in the group, to determine the value to be added to all in the group.
    /// </summary>
    public EnumAggregateFunction AggregateFunction { get; set; }

    /// <summary>
    /// The value column name to be used in calculations.
    /// </summary>
    public String ValueColumnName { get; set; }

    /// <summary>
    /// The name of the new column to create and write the group value to.
    /// </summary>
    public String NewAttributeName { get; set; }

    /// <summary>
    /// Captured in Execute so GetAggregateValue can choose between TimeSpan and double handling
    /// without the log.
    /// </summary>
    private TypeEnum ValueColumnDataType { get; set; }

    /// <summary>
    /// The list of filters that determine the cases we need to fully process.
    /// </summary>
    [JsonIgnore]
    public SuperFilterList FilterList { get; set; } = new SuperFilterList();

    /// <summary>
    /// Settings for filter list used by this operator object.
    /// </summary>
    public string FilterListSettings { get; set; }

    /// <summary>
    /// Execute the operator against the received log object.
    /// </summary>
    /// <param name="log"></param>
    /// <returns></returns>
    public Model.Super.SuperLog Execute(Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
      // Validate inputs
      if (this.NewAttributeName == null)
      {
        throw new EnrichmentErrorException("NewAttributeName is null");
      }
      if (this.ValueColumnName == null)
      {
        throw new EnrichmentErrorException("ValueColumnName is null");
      }

      // Look up the value column.
      var valueColumn = log.GetColumn(ValueColumnName);
      if (valueColumn == null)
      {
        throw new ArgumentException("Column: " + this.ValueColumnName + " is not a valid column");
      }

      if (this.AggregateFunction == EnumAggregateFunction.Unknown)
      {
        throw new EnrichmentErrorException("AggregateFunction is unknown");
      }

      TypeEnum resultDataType;
      DisplayFormatEnum displayFormat;
      switch (this.AggregateFunction)
      {
        case EnumAggregateFunction.CaseCount:
        case EnumAggregateFunction.Count:
        case EnumAggregateFunction.NotNoneCount:
        case EnumAggregateFunction.DistinctCount:
        case EnumAggregateFunction.NoneCount:
          resultDataType = TypeEnum.Int32;
          displayFormat = DisplayFormatEnum.Number;
          break;

        case EnumAggregateFunction.Sum:
        case EnumAggregateFunction.Median:
        case EnumAggregateFunction.Mean:
          // Timespan sums, medians and means stay TimeSpan values; every other type is aggregated
          // as double.
          if (valueColumn.DataType == TypeEnum.TimeSpan)
          {
            resultDataType = TypeEnum.TimeSpan;
            displayFormat = DisplayFormatEnum.TimeSpan;
          }
          else
          {
            resultDataType = TypeEnum.Double;
            displayFormat = DisplayFormatEnum.Number;
          }

          break;

        case EnumAggregateFunction.Max:
        case EnumAggregateFunction.Min:
          // Max and Min return one of the column's own values, so the result keeps the source type
          // and format.
          resultDataType = valueColumn.DataType;
          displayFormat = valueColumn.DisplayFormat;
          break;

        default:
          throw new EnrichmentErrorException((String.Format("Invalid AggregateFunction: {0}", this.AggregateFunction)));
      }

      this.ValueColumnDataType = valueColumn.DataType;

      // CaseCount still gets an Int result type above, but it is rejected here before any column
      // is added, so the CaseCount branch in GetAggregateValue is never reached from Execute.
      if (this.AggregateFunction == EnumAggregateFunction.CaseCount)
      {
        throw new EnrichmentErrorException("AggregateFunction is CaseCount");
      }

      // When the column already exists it is reused as is; its data type is not checked against
      // resultDataType.
      if (log.CaseTable.HasColumn(this.NewAttributeName) == false)
      {
        var outputAttribute = log.CaseTable.AddColumnLater(this.NewAttributeName, resultDataType, false, SuperColumnType.Calculated, new string[] { this.ValueColumnName }, null, this.NewAttributeName, displayFormat);
        if (outputAttribute != null)
        {
          // Overrides the displayFormat chosen by the switch with the value column's own format,
          // so count results on a Timespan column, for example, take that column's format rather
          // than Integer.
          outputAttribute.DisplayFormat = valueColumn.DisplayFormat;
        }
      }

      var caseView = log.CaseView;
      // Without filters every case is processed; with filters, cases outside the view keep their
      // existing value in the new column.
      if ((FilterList?.List != null) && (FilterList.List.Count > 0))
      {
        caseView = FilterList.Execute(log.CaseView);
      }

      // Group rows by the group-by column value, then calculate the aggregate
      // across the value column for each group.
      var groupedResults = caseView.Rows
          .Select(row => new { row, groupValue = row.GetValue(this.GroupByColumnName) })
          .GroupBy(a => a.groupValue, a => a.row)
          .Select(grp => new
          {
            grp,
            values = grp.Select(row => row.GetValue(this.ValueColumnName))
          })
          .Select(a => new
          {
            Key = a.grp.Key,
            AggregateValue = this.GetAggregateValue(a.values),
            Cases = a.grp.ToArray()
          });

      // Materializes the query once, but the result is discarded; the foreach below enumerates
      // groupedResults again, so grouping and every aggregate are computed a second time.
      groupedResults.ToList();

      foreach (var x in groupedResults)
      {
        foreach (var caseRow in x.Cases)
        {
          // Groups whose aggregate is null are left untouched, so those cases keep whatever value
          // the new column already held.
          if (x.AggregateValue != null)
          {
            caseRow.SetValue(this.NewAttributeName, x.AggregateValue);
          }
        }
      }

      return log;
    }

    /// <summary>
    /// Calculate the aggregate value for the group of case row values.
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    private Object GetAggregateValue(IEnumerable<dynamic> values)
    {
      switch (this.AggregateFunction)
      {
        case EnumAggregateFunction.CaseCount:
          return values.Count();

        case EnumAggregateFunction.Count:
        case EnumAggregateFunction.NotNoneCount:
          // Counts values that are not null, for example [3, null, 5] gives 2. NoneCount on the
          // same group gives 1.
          return values.Count(v => v != null);

        case EnumAggregateFunction.NoneCount:
          return values.Count(v => v == null);

        case EnumAggregateFunction.DistinctCount:
          return values.Where(v => (object)v != null).Select(v => (object)v).Distinct().Count();

        case EnumAggregateFunction.Sum:
          if (this.ValueColumnDataType == TypeEnum.TimeSpan)
          {
            return SuperStatistics.Sum(GetTimeSpanValues(values));
          }
          else
          {
            return SuperStatistics.Sum(this.ConvertToDoubleValues(values));
          }

        case EnumAggregateFunction.Mean:
          if (this.ValueColumnDataType == TypeEnum.TimeSpan)
          {
            return SuperStatistics.Mean(GetTimeSpanValues(values));
          }
          else
          {
            return SuperStatistics.Mean(this.ConvertToDoubleValues(values));
          }

        case EnumAggregateFunction.Median:
          if (this.ValueColumnDataType == TypeEnum.TimeSpan)
          {
            return SuperStatistics.Median(GetTimeSpanValues(values));
          }
          else
          {
            return SuperStatistics.Median(this.ConvertToDoubleValues(values));
          }

        case EnumAggregateFunction.Max:
          // Compares the boxed values, so every non-null value in the group must be of the same
          // comparable type. An empty group or an all-null group returns null here instead of
          // throwing.
          return values.Where(v => (object)v != null).Max(v => (object)v);

        case EnumAggregateFunction.Min:
          return values.Where(v => (object)v != null).Min(v => (object)v);

        default:
          return null;
      }
    }

    private static TimeSpan[] GetTimeSpanValues(IEnumerable<dynamic> values)
    {
      // Nulls are dropped before the cast, so every non-null value in a Timespan column must unbox
      // to TimeSpan.
      return values.Where(v => (object)v != null).Select(v => (TimeSpan)v).ToArray();
    }

    private double[] ConvertToDoubleValues(IEnumerable<dynamic> values)
    {
      var result = new List<double>();
      // Only Int, Duration, Long and Double are converted. Any other type gives an empty array, so
      // Sum, Mean and Median see no values.
      switch (this.ValueColumnDataType)
      {
        case TypeEnum.Int32:
        case TypeEnum.TimeSpan:
          foreach (dynamic value in values)
          {
            if (value != null)
            {
              // The explicit cast widens int values to double. For example, 3 and 4 become 3.0 and
              // 4.0 before aggregation.
              result.Add((double)value);
            }
          }

          break;
        case TypeEnum.Int64:
          foreach (dynamic value in values)
          {
            if (value != null)
            {
              // Long values are added through dynamic conversion to double, which can lose
              // precision above 2^53.
              result.Add(value);
            }
          }

          break;
        case TypeEnum.Double:
          foreach (dynamic value in values)
          {
            if (value != null)
            {
              result.Add(value);
            }
          }

          break;
      }

      return result.ToArray();
    }

    /// <summary>
    /// Returns an array of columns that are valid to group by.
    /// </summary>
    /// <returns></returns>
    public static SuperColumn[] GetValidGroupByColumns(SuperCaseView caseView)
    {
      // Hidden columns are excluded. Timespan is not in the list, although it is accepted as a
      // value column.
      return caseView.CaseTable.ColumnList.Where(column =>
        (column.DataType == TypeEnum.String
        || column.DataType == TypeEnum.DateTime
        || column.DataType == TypeEnum.Int64
        || column.DataType == TypeEnum.Boolean
        || column.DataType == TypeEnum.TimeSpan
        || column.DataType == TypeEnum.Double
        || column.DataType == TypeEnum.Int32)
        && (column.Hidden == false)).ToArray();
    }

    /// <summary>
    /// Returns an array of columns that are valid to get the value from.
    /// </summary>
    /// <returns></returns>
    public static SuperColumn[] GetValidValueColumns(SuperCaseView caseView)
    {
      return caseView.CaseTable.ColumnList.Where(column => column.Hidden == false).ToArray();
    }

    /// <summary>
    /// Returns true if the target attributes are already populated in the
    /// log and are recalculated if requested.
    /// </summary>
    /// <param name="log"></param>
    /// <returns></returns>
    public bool IsAlreadyCalculated(SuperLog log)
    {
      // Existing columns count as calculated even if they were created elsewhere or only partly
      // filled.
      if (log.CaseTable.HasColumn(this.NewAttributeName))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Loads the operator settings from the seriaized JSON text.
    /// </summary>
    public void LoadSettingsFromText(string text)
    {
      // Only the listed properties are copied. ValueColumnDataType is private and is set again on
      // each Execute.
      var settings = JsonConvert.DeserializeObject<OperatorSetGroupValue>(text);

      if (settings != null)
      {
        this.GroupByColumnName = settings.GroupByColumnName;
        this.AggregateFunction = settings.AggregateFunction;
        this.ValueColumnName = settings.ValueColumnName;
        this.NewAttributeName = settings.NewAttributeName;

        // Without stored filter settings the existing FilterList is kept unchanged.
        if (settings.FilterListSettings != null)
        {
          this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
        }
      }
    }

    /// <summary>
    /// Saves the operator settings to the serialized JSON text.
    /// This is written to the operator memento when this block is saved.
    /// </summary>
    public string SaveSettingsToString()
    {
      // Refreshes the filter JSON before serializing, because FilterList itself is marked
      // JsonIgnore.
      this.FilterListSettings = this.FilterList.SaveSettingsToString();
      return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
    }

    /// <summary>
    /// The aggregate functions GetAggregateValue computes for a value column: the null counts for
    /// every column, sum, mean and median for numbers and timespans, max and min for all but booleans.
    /// </summary>
    public static EnumAggregateFunction[] GetAggregateFunctions(SuperCaseView caseView, SuperColumn valueColumn)
    {
      var result = new List<EnumAggregateFunction> { EnumAggregateFunction.NotNoneCount, EnumAggregateFunction.NoneCount };
      if (valueColumn.DataType is TypeEnum.Int32 or TypeEnum.Int64 or TypeEnum.Double or TypeEnum.Single or TypeEnum.TimeSpan)
      {
        result.AddRange(new[] { EnumAggregateFunction.Sum, EnumAggregateFunction.Mean, EnumAggregateFunction.Median });
      }
      if (valueColumn.DataType != TypeEnum.Boolean)
      {
        result.AddRange(new[] { EnumAggregateFunction.Max, EnumAggregateFunction.Min });
      }
      return result.ToArray();
    }
  }
}
