/*
 * Builds one table row per case, holding the case id, a nullable timestamp column for each
 * configured activity filled from the case's first time for that activity, and one column per
 * requested case attribute. The settings ActivityNames, CaseAttributes and MaxRows drive
 * Calculate: IsCaseViewValid requires at least one activity name, then the columns are set up,
 * then cases are walked in order until MaxRows rows exist. Invalid settings or any exception give
 * an output whose table holds only a CaseId column, plus an error result. Settings round-trip
 * through JSON via SaveSettingsToString and LoadSettingsFromText.
 */
using System;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Milestones
{
    public class CalculatorCaseMilestones : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent = null;

        public string[] ActivityNames { get; set; }

        public string[] CaseAttributes { get; set; }

        /// <summary>
        /// Cap on emitted rows. A value of zero or less set here makes Calculate emit no rows,
        /// while LoadSettingsFromText replaces such values with 50000.
        /// </summary>
        public int MaxRows { get; set; } = 50000;

        /// <summary>
        /// Checks the settings only; the case view argument is not inspected, so a view without
        /// cases still passes.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(BlockResultTypeEnum.Success);
            if (ActivityNames == null || ActivityNames.Length == 0)
            {
                result = new CalculatorResult(BlockResultTypeEnum.Error);
                result.AddErrorMessage("ActivityNames is required and must contain at least one activity.");
            }
            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            if (ActivityNames == null || ActivityNames.Length == 0)
            {
                return "show per-case milestones (no activities configured)";
            }
            return $"show per-case milestones for {ActivityNames.Length} activities";
        }

        /// <summary>
        /// On success the current settings are serialized and offered back as the suggested
        /// operator settings.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            if (ActivityNames == null || ActivityNames.Length == 0)
            {
                return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings,
                    "ActivityNames cannot be empty");
            }
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = this.SaveSettingsToString()
            };
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            try
            {
                var check = IsCaseViewValid(caseView);
                if (!check.IsOk)
                {
                    var empty = CreateEmptyTable();
                    return new CalculatorOutputBase(this.GetType().Name ?? "", null, empty)
                    {
                        Result = check
                    };
                }

                var activities = ActivityNames;
                // A null attribute list is treated as none, so only the CaseId and activity
                // columns are built.
                var attributes = CaseAttributes ?? Array.Empty<string>();

                var table = new DataTable("CaseMilestones");
                table.Columns.Add(new DataColumn() { ColumnName = "CaseId", DataType = typeof(string), Caption = "Case Id" });
                // Activity names become column names, so a repeated name, or one equal to CaseId
                // or to a requested attribute, makes Columns.Add throw DuplicateNameException,
                // which the outer catch turns into an error output.
                foreach (var activityName in activities)
                {
                    table.Columns.Add(new DataColumn()
                    {
                        ColumnName = activityName,
                        DataType = typeof(DateTime),
                        Caption = activityName,
                        AllowDBNull = true
                    });
                }
                foreach (var attributeName in attributes)
                {
                    // Presence is checked on the case table, but type and caption come from the
                    // log's column; if the log returns no such column, the column falls back to
                    // string with the raw name as caption.
                    if (caseView.CaseTable.HasColumn(attributeName))
                    {
                        var col = caseView.Log.GetColumn(attributeName);
                        var dotnetType = col != null ? TypeHelper.GetType(col.DataType) : typeof(string);
                        table.Columns.Add(new DataColumn()
                        {
                            ColumnName = attributeName,
                            DataType = dotnetType,
                            Caption = col?.DisplayName ?? attributeName,
                            AllowDBNull = true
                        });
                    }
                    else
                    {
                        // Attributes missing from the case table still get a string column, so
                        // every requested name appears in the output.
                        table.Columns.Add(new DataColumn()
                        {
                            ColumnName = attributeName,
                            DataType = typeof(string),
                            Caption = attributeName,
                            AllowDBNull = true
                        });
                    }
                }

                int rowsEmitted = 0;
                foreach (var caseRow in caseView.Rows)
                {
                    // Example: with MaxRows 50000 and 60000 cases, the first 50000 in
                    // caseView.Rows order are emitted and the rest are skipped; the reported count
                    // is 50000.
                    if (rowsEmitted >= MaxRows)
                        break;

                    var row = table.NewRow();
                    var caseId = caseRow.GetValue("CaseId");
                    row["CaseId"] = caseId != null ? caseId.ToString() : (object)DBNull.Value;

                    foreach (var activityName in activities)
                    {
                        var firstTime = caseRow.GetFirstActivityTime(activityName);
                        // Activities with no first time stay DBNull rather than a default
                        // DateTime.
                        row[activityName] = firstTime.HasValue ? (object)firstTime.Value : DBNull.Value;
                    }

                    foreach (var attributeName in attributes)
                    {
                        var value = caseRow.GetValue(attributeName);
                        // The value is stored as returned; if it cannot be converted to the
                        // column's type, the row assignment throws and the whole run ends in the
                        // outer catch.
                        row[attributeName] = value ?? (object)DBNull.Value;
                    }

                    table.Rows.Add(row);
                    rowsEmitted++;
                }

                try
                {
                    // Progress is reported once, at 100, after all rows; a throwing subscriber is
                    // logged so the computed table is still returned.
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception exception)
                {
                    valdetor.SuperLogging.Log.Error(exception, exception.Message ?? "");
                }

                return new CalculatorOutputBase(this.GetType().Name ?? "", rowsEmitted, table);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "CalculatorCaseMilestones.Calculate exception: " + ex.Message);
                var empty = CreateEmptyTable();
                // The error output carries the exception and an error message, with a CaseId-only
                // table and a null count where a successful run passes the emitted row count.
                var res = new CalculatorOutputBase(this.GetType().Name ?? "", null, empty)
                {
                    Result = new CalculatorResult(false) { Exception = ex }
                };
                res.Result.AddErrorMessage("CalculatorCaseMilestones.Calculate - System Error: " + ex.Message);
                return res;
            }
        }

        /// <summary>
        /// Minimal schema used for failure outputs: just CaseId, without a caption.
        /// </summary>
        private DataTable CreateEmptyTable()
        {
            var table = new DataTable("CaseMilestones");
            table.Columns.Add(new DataColumn()
            {
                ColumnName = "CaseId",
                DataType = typeof(string)
            });
            return table;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes into a separate instance and copies the three settings over, so a null
            // result, such as from the text null, leaves the current settings unchanged.
            var loaded = JsonConvert.DeserializeObject<CalculatorCaseMilestones>(text);
            if (loaded != null)
            {
                ActivityNames = loaded.ActivityNames;
                CaseAttributes = loaded.CaseAttributes;
                MaxRows = loaded.MaxRows <= 0 ? 50000 : loaded.MaxRows;
            }
        }
    }
}
