/*
 * Backs an editor for an activity-grouping operator. It loads per-activity case statistics from
 * the current case view, lets the user name the group, tick the activities to merge and choose a
 * master activity among them. OnInitialized must run first, because it sets the Operator, the
 * empty collections and the Loading flag that rendering reads; the statistics are filled only
 * after the first render. Each edit handler updates the Operator and then calls SaveOperator,
 * which stores both the object and its serialized settings on the shared wrapper.
 * ValidateInputSettings checks the Operator against the FluentValidation rules and reports the
 * outcome to the parent.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Activity.ActivityGrouping;

public partial class ActivityGroupingEditor : ValdetorDatasetOperatorEditorBase
{
    private OperatorActivityGrouping Operator { get; set; }

    private List<ActivityInfo> Activities { get; set; }

    private HashSet<ActivityInfo> SelectedActivities { get; set; }

    private bool Loading { get; set; }

    private bool RefreshMasterActivity { get; set; }

    private ActivityGroupingValidator Validator { get; set; }

    protected override void OnInitialized()
    {
        // The "as" cast yields null when the wrapper holds another operator type, and the markup
        // then renders nothing.
        this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorActivityGrouping;
        this.Activities = new List<ActivityInfo>();
        this.SelectedActivities = new HashSet<ActivityInfo>();
        // Loading starts true, so the checklist shows its loading state until the completion
        // callback passed in SetDefaultValuesOnAfterRender clears it.
        this.Loading = true;
        this.Validator = new ActivityGroupingValidator();
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render starts loading the statistics, so later renders do not append the
        // activities a second time.
        if (firstRender)
        {
            try
            {
                this.SetDefaultValuesOnAfterRender(this.DatasetOperatorEditorWrapper.CaseView);
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Failures are handed to RaiseException instead of escaping the render cycle.
                this.RaiseException(ex);
            }
        }
    }

    protected override void SetDefaultValuesOnAfterRender(SuperCaseView caseView)
    {
        // Runs off the render thread so computing activity stats does not block the UI;
        // InvokeAsync marshals the re-render back to the dispatcher. Loading is cleared only after
        // both lists are filled, so the checklist leaves its loading state with complete data.
        RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
    }

    /// <summary>
    /// Validates the current "input" values on this tile and notifies the parent whether they are valid
    /// </summary>
    public override void ValidateInputSettings()
    {
        // Messages from an earlier run are cleared, so the list reflects only the Operator's
        // current state.
        this.ValidationErrorMessages.Clear();

        var result = this.Validator.Validate(this.Operator);

        if (!result.IsValid)
        {
            this.ValidationErrorMessages.AddRange(result.Errors.Select(e => e.ErrorMessage));
        }

        // The parent is told the settings are valid exactly when no message remains; for example,
        // an empty ActivityGroupName adds one message and reports false.
        this.NotifyParent(!this.ValidationErrorMessages.Any());
    }

    private void SetValidActivityValues(SuperCaseView caseView)
    {
        var calculator = new CalculatorActivityInfo();
        var table = calculator.Calculate(caseView).GetFirstTable();
        // A null table makes GetStats return null, and both lists then keep their current
        // contents.
        var result = this.GetStats(table);
        if (result is not null)
        {
            // Filled on local copies and then swapped in, so a render in progress never sees the
            // collections change under it.
            var activities = new List<ActivityInfo>(this.Activities);
            var selectedActivities = new HashSet<ActivityInfo>(this.SelectedActivities, this.SelectedActivities.Comparer);
            foreach (var a in result)
            {
                // Saved selections are matched by activity name, so reopening the editor shows
                // them checked again; a null or empty Activities array checks nothing.
                if (this.Operator.Activities != null && this.Operator.Activities.Length > 0 && this.Operator.Activities.Contains(a.Name))
                {
                    if (!selectedActivities.Contains(a))
                    {
                        selectedActivities.Add(a);
                    }
                }

                activities.Add(a);
            }

            this.SelectedActivities = selectedActivities;
            this.Activities = activities;
        }
    }

    /// <summary>
    /// Maps each row of the activity-info table to an ActivityInfo and sorts the result by
    /// CaseCount descending, so the most frequent activities come first; a null table gives null
    /// and an empty table gives an empty list.
    /// </summary>
    private List<ActivityInfo>? GetStats(DataTable? data)
    {
        if (data is not null)
        {
            var list = new List<ActivityInfo>();
            foreach (DataRow? row in data.Rows)
            {
                // CasePercent is read as a fraction and scaled, so 0.25 becomes 25, and a null
                // Activity value becomes an empty name.
                var info = new ActivityInfo
                {
                    Name = row.Field<string>("Activity") ?? "",
                    CaseCount = row.Field<Int64>("CaseCount"),
                    CasePercent = row.Field<double>("CasePercent") * 100,
                    HexColor = row.Field<string>("Color")
                };

                list.Add(info);
            }
            list = list.OrderByDescending(s => s.CaseCount).ToList();
            return list;
        }

        return null;
    }

    private void SaveOperator()
    {
        // Both the object and its string settings are written, so the wrapper holds the same state
        // in either form.
        this.DatasetOperatorEditorWrapper.Operator = this.Operator;
        this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
    }

    private void HandleOnActivityGroupNameChanged(ChangeEventArgs args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                // Interpolation turns any non-null value into its string form, while a missing
                // value clears the name.
                this.Operator.ActivityGroupName = $"{args.Value}";
            }
            else
            {
                this.Operator.ActivityGroupName = string.Empty;
            }

            this.SaveOperator();
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
    {
        try
        {
            if (args is not null)
            {
                // The Operator keeps only the names, while SelectedActivities keeps the item
                // objects that the checklist and the master dropdown use.
                this.Operator.Activities = args.Select(a => a.Name).ToArray();
                this.SelectedActivities = new HashSet<ActivityInfo>(args);
                this.RefreshMasterActivity = true;
                Task.Delay(1);
                InvokeAsync(StateHasChanged);

                // Cleanup master activity if it's not one of the selected activities
                if (!this.Operator.Activities.Contains(this.Operator.MasterActivity))
                {
                    // For example, if the master is "Ship" and the new selection is "Pack" and
                    // "Bill", the master becomes empty and fails the MasterActivity rule until the
                    // user picks again.
                    this.Operator.MasterActivity = string.Empty;
                }

                this.SaveOperator();
                this.RefreshMasterActivity = false;
                Task.Delay(1);
                InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }

    private void HandleOnMasterActivityChanged(ChangeEventArgs args)
    {
        try
        {
            if (args is not null && args.Value is not null)
            {
                // The option's text is the activity name, so the stored value matches an entry in
                // Operator.Activities.
                this.Operator.MasterActivity = $"{args.Value}";
            }
            else
            {
                this.Operator.MasterActivity = string.Empty;
            }

            this.SaveOperator();
        }
        catch (Exception ex)
        {
            this.RaiseException(ex);
        }
    }
}
