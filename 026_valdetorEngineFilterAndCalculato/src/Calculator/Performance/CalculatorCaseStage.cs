using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator.Database;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    /// <summary>
    /// CalculatorCaseStage will take a Time datatype case Attribute and count the number of items that
    /// are below, between or above the received thresholds in the case table. The three case views
    /// that are the result of the counting can be passed to a proper comparer that will calculate the
    /// count differences between the three result sets and generate an alarm if needed.
    /// </summary>
    public partial class CalculatorCaseStage : CalculatorBase, ICalculator<CalculatorCaseStageOutput>, IDatabaseCalculator
    {
        /// <summary>
        /// The medium threshold determines what the threshold is for a stage to be in the Medium range. 30 days
        /// </summary>
        public TimeSpan MediumThreshold { get; set; } = TimeSpan.FromDays(30);

        /// <summary>
        /// The high threshold determines what is the threshold for a stage to be in the High range. 45 days
        /// </summary>
        public TimeSpan HighThreshold { get; set; } = TimeSpan.FromDays(45);

        /// <summary>
        /// Determines if the thresholds are specified in days, hours, minutes etc.
        /// </summary>
        public TimeSpanDurationTypeEnum TimeSpanUnits { get; set; } = TimeSpanDurationTypeEnum.Minutes;

        /// <summary>
        /// The case attribute we use to determine if the stage needs attention
        /// </summary>
        public string TimeColumnName { get; set; }

        public string StageName { get; set; }

        /// <summary>
        /// List of case attributes to be displayed with the stage when hovering over the timeline
        /// </summary>
        public string[] ListAttributes { get; set; } = Array.Empty<string>();

        /// <summary>
        /// List of case attributes to show in the details view.
        /// </summary>
        public string[] DetailAttributes { get; set; } = Array.Empty<string>();

        /// <summary>
        /// If set to true alarms will be generated. If set to false they are suppressed.
        /// </summary>
        public bool GenerateAlarms { get; set; }

        /// <summary>
        /// The message template to use for the alarms.
        /// </summary>
        public string MessageTemplate { get; set; }

        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Counts the number of case rows that have a timespan value in the row that is lower or equal to the medium threshold
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorCaseStageOutput Calculate(SuperCaseView caseView)
        {
            // A missing column name fails before any lookup, so the checks below only deal with a
            // name that is set.
            ArgumentNullException.ThrowIfNull(TimeColumnName, nameof(TimeColumnName));

            if (!caseView.CaseTable.HasColumn(TimeColumnName))
            {
                throw new ValdetorEngineException($"The column {TimeColumnName} does not exist in the case table");
            }

            var caseTable = caseView.CaseTable;

            var attributeColumn = caseTable.GetColumn(TimeColumnName);

            // Checked again because HasColumn passing does not by itself prove GetColumn returns a
            // column.
            if (attributeColumn == null)
            {
                throw new ValdetorEngineException($"The column {TimeColumnName} does not exist in the case table");
            }

            var normalCases = new List<SuperCaseRow>();
            var mediumCases = new List<SuperCaseRow>();
            var highCases = new List<SuperCaseRow>();
            var otherCases = new List<SuperCaseRow>();
            // Longest durations seen in each band; they stay zero while the band is empty and feed
            // AlarmTime.
            var highResult = new TimeSpan(0, 0, 0);
            var mediumResult = new TimeSpan(0, 0, 0);

            //this is the filter part of the calculator. first we filter the cases and then we do the calculations

            // across all the cases in the view
            if (FilterList != null)
                caseView = FilterList.Execute(caseView);

            // Read from the log but never used in the banding below.
            var currentLogDate = caseView.Log.GetCompanyCurrentDateTime();

            foreach (var caseRow in caseView.Rows)
            {
                // Values that are not TimeSpan become null through the "as" cast and go to the
                // unknown list, just like empty cells.
                var attributeValue = caseRow.GetValue(attributeColumn.ColumnName) as TimeSpan?;

                if (attributeValue != null)
                {
                    // Both bounds are exclusive, so a value exactly on a threshold falls in the
                    // lower band. With the defaults, 30 days is normal, 30 days plus one tick is
                    // medium, 45 days is medium and anything longer is high. High is tested first,
                    // so if HighThreshold is below MediumThreshold the medium band can never be
                    // reached.
                    if (attributeValue > HighThreshold)
                    {
                        highCases.Add(caseRow);
                        if (attributeValue > highResult)
                        {
                            highResult = attributeValue.Value;
                        }
                    }
                    else if (attributeValue > MediumThreshold)
                    {
                        mediumCases.Add(caseRow);
                        if (attributeValue > mediumResult)
                        {
                            mediumResult = attributeValue.Value;
                        }
                    }
                    else
                    {
                        normalCases.Add(caseRow);
                    }
                }
                else
                {
                    otherCases.Add(caseRow);
                }
            }

            var normalView = new SuperCaseView(caseView.CaseTable, normalCases);
            var mediumView = new SuperCaseView(caseView.CaseTable, mediumCases);
            var highView = new SuperCaseView(caseView.CaseTable, highCases);
            var unknownView = new SuperCaseView(caseView.CaseTable, otherCases);

            // Stays Normal with a zero time unless a high or medium case exists. High takes
            // priority and reports the longest high duration, for example 60 days when the values
            // are 50 and 60 days.
            var alarmTime = new TimeSpan(0, 0, 0);
            var alarmLevel = StageAlarmLevel.Normal;

            if (highCases.Count > 0)
            {
                alarmLevel = StageAlarmLevel.High;
                alarmTime = highResult;
            }
            else if (mediumCases.Count > 0)
            {
                alarmLevel = StageAlarmLevel.Medium;
                alarmTime = mediumResult;
            }

            // preparation of the table for the database output

            var debugTable = new DataTable("CalculatorCaseStage");
            debugTable.Columns.Add(new DataColumn() { ColumnName = "Name", DataType = typeof(string), Caption = "Name" });
            debugTable.Columns.Add(new DataColumn() { ColumnName = "Value", DataType = typeof(object), Caption = "Value" });
            // Carries the matching case view for each count row and is flagged Hidden. The alarm
            // rows leave it empty.
            var caseViewColumn = new DataColumn() { ColumnName = "CaseView", DataType = typeof(object) };
            caseViewColumn.ExtendedProperties.Add("Hidden", true);
            debugTable.Columns.Add(caseViewColumn);

            debugTable.Rows.Add("AlarmLevel", alarmLevel.ToString());
            // Unknown cases are left out of this table but are still present in the output object.
            debugTable.Rows.Add("AlarmTime", alarmTime.ToString());
            debugTable.Rows.Add("NormalCount", normalView.Rows.Count, normalView);
            debugTable.Rows.Add("MediumCount", mediumView.Rows.Count, mediumView);
            debugTable.Rows.Add("HighCount", highView.Rows.Count, highView);

            var output = new CalculatorCaseStageOutput(normalView, mediumView, highView, unknownView)
            {
                AlarmTime = alarmTime,
                AlarmLevel = alarmLevel,
            };

            output.Tables = new[] { debugTable };

            // Only a single completion event is raised; there is no intermediate progress.
            ProgressEvent?.Invoke(100);

            return output;
        }

        /// <summary>
        /// The settings Calculate needs: a time column of the case table, and a medium threshold
        /// below the high one.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (string.IsNullOrEmpty(TimeColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "TimeColumnName cannot be empty");

            if (caseView != null && !caseView.CaseTable.HasColumn(TimeColumnName))
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, $"The column {TimeColumnName} does not exist in the case table");

            if (MediumThreshold >= HighThreshold)
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "MediumThreshold must be below HighThreshold");

            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
        }

        /// <summary>
        /// Always reports success. Missing columns are reported instead by exceptions thrown from
        /// Calculate.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Returns the attributes from the case view that have Time datatype. We only support these attributes
        /// in the calculator
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidTimeColumns (SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.TimeSpan && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Returns the attributes from the case view that we change to strings and show them in a list.
        /// We do not support the calculated columns in this list
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidListColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => !column.IsCalculated && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Use one of the predefined settings to initialize the various settings of this block.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // The deserialized instance only carries values; they are copied onto this instance
            // one by one. FilterList is not serialized ([JsonIgnore]), so it is rebuilt from its
            // own settings string.
            var settings = JsonConvert.DeserializeObject<CalculatorCaseStage>(text);

            if (settings != null)
            {
                MediumThreshold = settings.MediumThreshold;
                HighThreshold = settings.HighThreshold;
                TimeColumnName = settings.TimeColumnName;
                TimeSpanUnits = settings.TimeSpanUnits;
                StageName = settings.StageName;
                GenerateAlarms = settings.GenerateAlarms;
                MessageTemplate = settings.MessageTemplate;
                ListAttributes = settings.ListAttributes;
                DetailAttributes = settings.DetailAttributes;

                // When the settings have no filter text, the current FilterList is kept as it is.
                if (settings.FilterListSettings != null)
                {
                    this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
                }
            }
        }

        /// <summary>
        /// Easily dump the instance variables in this calculator to a json string.
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            // Must run before serializing so the filter, which is ignored by JSON, is carried in
            // FilterListSettings.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();

            return ValdetorJson.SerializeObject(this);
        }


        /// <summary>
        /// Returns a short description of the calculator
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return "This is a stage calculator";
        }
    }
}
