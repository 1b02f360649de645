/*
 * Runs the editor for a "should end with" conformance operator, where the user picks activities, a
 * severity and a rule name. Each change is written back to the operator and serialized into the
 * wrapper's Settings. On first render it fills the severity list, then, through
 * RunOffRenderThread, builds activity statistics from FilterEndsWith.GetValidEventValues for the
 * ActivityName column. The statistics are colored from the log's activity info and sorted by case
 * count, and activities already named in the operator's ColumnValues are preselected.
 * ValidateInputSettings applies a FluentValidation validator to the operator and tells the parent
 * whether it passed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using ActivityInfo = valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem.ActivityInfo;

namespace valdetor.DatasetOperatorViews.Case.ConformanceEndWith
{
    public partial class ConformanceShouldEndWithEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorConformanceShouldEndWith Operator { get; set; }
        private List<SeverityEnum> ValidSeverity { get; set; }
        private ConformanceShouldEndWithValidator Validator { get; set; }
        private List<ActivityInfo> Activities { get; set; }
        private HashSet<ActivityInfo> SelectedActivities { get; set; }
        private bool Loading { get; set; }
        protected override void OnInitialized()
        {
            ValidSeverity = new List<SeverityEnum>();
            Validator = new ConformanceShouldEndWithValidator();
            Activities = new List<ActivityInfo>();
            SelectedActivities = new HashSet<ActivityInfo>();
            // The "as" cast yields null when the wrapper holds an operator of another type.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceShouldEndWith;
            // Loading stays true until the completion delegate passed in
            // SetDefaultValuesOnInitialized clears it.
            Loading = true;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Defaults are loaded once; later renders skip this block.
            if (firstRender)
            {
                try
                {
                    SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }
        protected override void SetDefaultValuesOnInitialized(Engine.Model.Super.SuperCaseView caseView)
        {
            SetValidSeverity();
            // The second delegate clears Loading; it is passed alongside the activity loading.
            RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
        }
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();
            var results = Validator.Validate(Operator);
            if (!results.IsValid)
            {
                ValidationErrorMessages.AddRange(results.Errors.Select(e => e.ErrorMessage));
            }
            // The parent is told true only when validation produced no messages.
            NotifyParent(!ValidationErrorMessages.Any());
        }
        private void SetValidActivityValues(SuperCaseView caseView)
        {
            // Reads the wrapper's CaseView rather than the parameter; the only shown caller passes
            // that same object.
            var data = FilterEndsWith.GetValidEventValues(DatasetOperatorEditorWrapper.CaseView, "ActivityName");
            var stats = GetStats(data, caseView.Log.ActivityInfoList);
            // Stats are null only when the data table is null, and then both collections are left
            // unchanged.
            if (stats != null)
            {
                // Filled on local copies and then swapped in, so a render in progress never sees
                // the collections change under it.
                var activities = new List<ActivityInfo>(Activities);
                // The copy keeps the existing set's comparer so membership checks behave as
                // before.
                var selectedActivities = new HashSet<ActivityInfo>(SelectedActivities, SelectedActivities.Comparer);
                foreach (var stat in stats)
                {
                    // An activity is preselected when its name is in the saved ColumnValues; with
                    // ColumnValues ["Close"], the stat named "Close" goes into the selection.
                    if (Operator.ColumnValues != null && Operator.ColumnValues.Length > 0 && Operator.ColumnValues.Contains(stat.Name))
                    {
                        if(!selectedActivities.Contains(stat))
                            selectedActivities.Add(stat);
                    }

                    // Every stat is appended to what Activities already held, selected or not.
                    activities.Add(stat);
                }

                SelectedActivities = selectedActivities;
                Activities = activities;
            }
        }
        private List<ActivityInfo> GetStats(DataTable data, SuperActivityInfoList activityInfos)
        {
            if (data != null)
            {
                // The list is fetched once, outside the row loop.
                var activityList = activityInfos?.GetList();
                var stats = new List<ActivityInfo>();
                foreach (DataRow row in data.Rows)
                {
                    // Field<T> throws if a column holds a value of another type, so the table must
                    // supply a string name, a long count and a double percent.
                    ActivityInfo stat = new ActivityInfo()
                    {
                        Name = row.Field<string>("ActivityName"),
                        CaseCount = row.Field<long>("Count"),
                        CasePercent = row.Field<double>("Percent"),
                    };
                    if (activityInfos != null)
                    {
                        // Matching uses string.Equals, so it is ordinal and case-sensitive;
                        // entries with a null name are skipped and the first match wins.
                        var activityInfo = activityList.FirstOrDefault(a => a.ActivityName != null && a.ActivityName.Equals(stat.Name));
                        if (activityInfo != null)
                        {
                            stat.HexColor = activityInfo.Color;
                        }
                    }
                    stats.Add(stat);
                }
                // Case counts 5, 12 and 8 come out as 12, 8, 5.
                return stats.OrderByDescending(s => s.CaseCount).ToList();
            }
            return null;
        }
        private void SetValidSeverity()
        {
            // The order added here is the order shown in the severity drop-down: Low,
            // High, Medium.
            ValidSeverity.Add(SeverityEnum.Low);
            ValidSeverity.Add(SeverityEnum.High);
            ValidSeverity.Add(SeverityEnum.Medium);
        }
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            // The operator and its serialized settings are updated together so the wrapper's two
            // copies agree.
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }
        private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
        {
            try
            {
                if (args != null)
                {
                    // Names follow the order of args; an empty selection stores an empty array,
                    // which the validator rejects.
                    Operator.ColumnValues = args.Select(a => a.Name).ToArray();
                    SelectedActivities = new HashSet<ActivityInfo>(args);
                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnSeverityChanged(string args)
        {
            try
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings; a string
                // that fails to parse leaves Severity unchanged.
                if (!string.IsNullOrEmpty(args) && System.Enum.TryParse(args, out SeverityEnum s))
                {
                    Operator.Severity = s;
                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
        private void HandleOnRuleNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The value is turned into text through string interpolation.
                    Operator.RuleName = $"{args.Value}";
                }
                else
                {
                    // A missing event or value clears the name, which the validator then reports.
                    Operator.RuleName = string.Empty;
                }
                SaveOperator();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }
    }
    internal class ConformanceShouldEndWithValidator : AbstractValidator<OperatorConformanceShouldEndWith>
    {
        public ConformanceShouldEndWithValidator()
        {
            // CascadeMode.Stop reports only the first failing check per property, so a null
            // RuleName yields the NotNull message alone.
            RuleFor(x => x.RuleName).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
            RuleFor(x => x.ColumnValues).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
