/*
 * Lets a user configure a conformance operator that checks how cases start, by setting a rule
 * name, a severity and a set of selected activities. OnInitialized creates empty collections and
 * takes the wrapper's operator if it has the expected type. The first render then fills the
 * severity choices and loads activity statistics from the case view, pre-selecting any activity
 * whose name is already in the operator's column values. The change handlers write into Operator
 * and then call SaveOperator, which puts the operator and its serialized settings back on the
 * wrapper. ValidateInputSettings runs the FluentValidation rules and tells the parent whether any
 * errors were found.
 */
using FluentValidation;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.Blazor.SimpleComponents;
using valdetor.Studio.Blazor.SimpleComponents;
using valdetor.Super.Components.Select;
using valdetor.Super.Components.Checklist;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.EnrichmentAPI;

namespace valdetor.DatasetOperatorViews.Case.ConformanceStartWith
{
    public partial class ConformanceShouldStartWithEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Left null when the wrapper holds an operator of a different type.
        /// </summary>
        private OperatorConformanceShouldStartWith Operator { get; set; }
        private List<SeverityEnum> ValidSeverity { get; set; }
        private ConformanceShouldStartWithValidator Validator { get; set; }
        private List<ActivityInfo> Activities { get; set; }
        private HashSet<ActivityInfo> SelectedActivities { get; set; }
        private bool Loading { get; set; } = false;

        protected override void OnInitialized()
        {
            ValidSeverity = new List<SeverityEnum>();
            Validator = new ConformanceShouldStartWithValidator();
            Activities = new List<ActivityInfo>();
            SelectedActivities = new HashSet<ActivityInfo>();

            if (DatasetOperatorEditorWrapper.Operator is OperatorConformanceShouldStartWith)
            {
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceShouldStartWith;
            }

            // Stays true until the completion callback passed to RunOffRenderThread clears it.
            this.Loading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (firstRender)
                {
                    try
                    {
                        SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
                        // Yielding and then calling StateHasChanged renders the component again
                        // with the severity list that was just filled.
                        await Task.Delay(1);
                        await this.InvokeAsync(this.StateHasChanged);
                    }
                    catch (Exception e)
                    {
                        RaiseException(e);
                    }
                }
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidSeverity();

            // The activity load is handed to RunOffRenderThread together with a second callback
            // that clears Loading.
            RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
        }

        public override void ValidateInputSettings()
        {
            this.ValidationErrorMessages.Clear();

            var results = this.Validator.Validate(Operator);

            if (!results.IsValid)
            {
                this.ValidationErrorMessages.AddRange(results.Errors.Select(e => e.ErrorMessage));
            }

            this.NotifyParent(!this.ValidationErrorMessages.Any());
        }

        private void SetValidActivityValues(SuperCaseView caseView)
        {
            // The returned table is read by GetStats by column name, so it must contain
            // ActivityName, Count and Percent.
            var result = FilterStartsWith.GetValidEventValues(DatasetOperatorEditorWrapper.CaseView, "ActivityName");


            // A null table gives null stats, and the existing collections are then left as they
            // are.
            var stats = GetStats(result, caseView.Log.ActivityInfoList);

            if (stats != null)
            {
                // Filled on local copies and then swapped in, so a render in progress never sees
                // the collections change under it.
                var activities = new List<ActivityInfo>(Activities);
                // The copy keeps the original set's comparer, so Contains below matches items the
                // same way the live set does.
                var selectedActivities = new HashSet<ActivityInfo>(SelectedActivities, SelectedActivities.Comparer);
                foreach (var stat in stats)
                {
                    // Matching is by name. For example, ColumnValues ["A"] and stats A and B
                    // select only A, while both are appended to the activity list.
                    if (Operator.ColumnValues != null && Operator.ColumnValues.Length > 0 && Operator.ColumnValues.Contains(stat.Name))
                    {
                        if (!selectedActivities.Contains(stat))
                            selectedActivities.Add(stat);
                    }
                    activities.Add(stat);
                }

                SelectedActivities = selectedActivities;
                Activities = activities;
            }
        }

        // Extracts stat information from the returned table
        private List<ActivityInfo> GetStats(DataTable data, SuperActivityInfoList activityInfos)
        {
            // A null table makes this return null rather than an empty list.
            if (data != null)
            {
                var configuredActivityInfoList = activityInfos?.GetList();

                var itemStats = new List<ActivityInfo>();

                foreach (DataRow dr in data.Rows)
                {
                    // Field<T> throws if Count is not stored as Int64, if Percent is not stored as
                    // double, or if either holds DBNull.
                    var stat = new ActivityInfo()
                    {
                        Name = dr.Field<string>("ActivityName"),
                        CaseCount = dr.Field<Int64>("Count"),
                        CasePercent = dr.Field<double>("Percent")
                    };

                    if (activityInfos != null)
                    {
                        // The name comparison is exact and case-sensitive, and the first
                        // configured entry that matches supplies the color.
                        var color = configuredActivityInfoList.FirstOrDefault(a => a.ActivityName != null && a.ActivityName.Equals(stat.Name));

                        if (color != null)
                            stat.HexColor = color.Color;
                    }

                    itemStats.Add(stat);
                }
                
                // The list is ordered by case count, highest first. For example, counts 3, 10 and
                // 7 become 10, 7, 3.
                itemStats = itemStats.OrderByDescending(s => s.CaseCount).ToList();

                return itemStats;
            }

            return null;
        }

        private void SetValidSeverity()
        {
            // These append to the list, so the list grows by three on each call.
            ValidSeverity.Add(SeverityEnum.Low);
            ValidSeverity.Add(SeverityEnum.Medium);
            ValidSeverity.Add(SeverityEnum.High);
        }


        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = Operator;
            // The settings string is rebuilt from the operator on every saved change.
            this.DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
        {
            try
            {
                if (args != null)
                {
                    // An empty selection stores an empty array, which the validator rejects.
                    Operator.ColumnValues = args.Select(a => a.Name).ToArray();
                    SelectedActivities = new HashSet<ActivityInfo>(args);
                    SaveOperator();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        private void HandleOnSeverityChanged(string args)
        {
            try
            {
                // Enum.TryParse also accepts numeric strings. Input that cannot be parsed leaves
                // the severity unchanged and skips the save.
                if (!string.IsNullOrEmpty(args) && Enum.TryParse(args, out SeverityEnum g))
                {
                    Operator.Severity = (SeverityEnum)g;
                    SaveOperator();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void HandleOnRuleNameChanged(ChangeEventArgs args)
        {
            try
            {
                // A missing value stores an empty rule name, which fails validation. The change is
                // still saved.
                if (args != null && args.Value != null)
                {
                    Operator.RuleName = $"{args.Value}";
                }
                else
                {
                    Operator.RuleName = string.Empty;
                }

                SaveOperator();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

    }
}
