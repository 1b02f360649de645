/*
 * Backs an editor for an operator that flags repeated activities, where the user sets a rule group
 * name, a severity and a set of activity names. On first render it fills the severity choices. Off
 * the render thread, it loads activity statistics from the case view through an activity-info
 * calculator and checks those whose names are already in the operator's ActivityNames. Every
 * change handler writes into the one shared Operator and then calls SaveOperator, which pushes the
 * operator and its serialized settings back to the wrapper. ValidateInputSettings runs the
 * FluentValidation validator and reports pass or fail to the parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Types;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Super.Components.Select;
using valdetor.Super.Components.Checklist;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRepeats
{
    public class ConformanceDontAllowRepeatsEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Set by an "as" cast, so it is null when the wrapper holds another operator type;
        /// BuildRenderTree then renders nothing.
        /// </summary>
        private OperatorConformanceDontAllowRepeats Operator { get; set; }
        /// <summary>
        /// Choices for the severity select, appended by SetValidSeverity in the order High, Low,
        /// Medium.
        /// </summary>
        private List<SeverityEnum> ValidSeverity { get; set; }
        private ConformanceDontAllowRepeatsValidator Validator { get; set; }
        private List<ActivityInfo> Activities { get; set; }
        /// <summary>
        /// The checked subset of Activities, replaced as a whole by the checklist callback.
        /// </summary>
        private HashSet<ActivityInfo> SelectedActivities { get; set; }
        /// <summary>
        /// Passed to the checklist; true from OnInitialized until the background activity load
        /// finishes.
        /// </summary>
        private bool Loading { get; set; }

        /// <summary>
        /// Only allocates empty collections and takes the operator; data loading waits for the
        /// first render so the component can appear with Loading set.
        /// </summary>
        protected override void OnInitialized()
        {
            ValidSeverity = new List<SeverityEnum>();
            Validator = new ConformanceDontAllowRepeatsValidator();

            Activities = new List<ActivityInfo>();
            SelectedActivities = new HashSet<ActivityInfo>();

            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceDontAllowRepeats;
            Loading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loads defaults once; running again would append the severities a second time and
            // reload the activities.
            if (firstRender)
            {
                try
                {
                    SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
                    // Yields once, then requests a re-render so the severity options added
                    // synchronously above get drawn.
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
            // Runs synchronously, so the severities exist before the re-render requested in
            // OnAfterRenderAsync.
            SetValidSeverity();
            // This task is not awaited. Its exceptions never reach the catch in
            // OnAfterRenderAsync. Loading is cleared only after Activities has been filled, so the
            // checklist never shows as finished while still empty.
            RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
        }

        /// <summary>
        /// Clears old messages first, so the result reflects only the current operator; for
        /// example, an empty RuleGroupName and null ActivityNames give two messages and
        /// NotifyParent(false).
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages.Clear();

            var validationResult = Validator.Validate(Operator);
            if (!validationResult.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResult.Errors.Select(e => e.ErrorMessage));
            }

            NotifyParent(!ValidationErrorMessages.Any());
        }

        /// <summary>
        /// Builds the checklist data from the first table of the calculator result; when that table
        /// is null, GetStats returns null and both collections stay unchanged.
        /// </summary>
        private void SetValidActivityValues(Engine.Model.Super.SuperCaseView caseView)
        {
            var dataTable = new CalculatorActivityInfo().Calculate(caseView).GetFirstTable();
            var stats = GetStats(dataTable);
            if (stats != null)
            {
                // Filled on local copies and then swapped in, so a render in progress never sees
                // the collections change under it.
                var activities = new List<ActivityInfo>(Activities);
                // The copy keeps the original comparer, so Contains behaves as it does on the
                // current set.
                var selectedActivities = new HashSet<ActivityInfo>(SelectedActivities, SelectedActivities.Comparer);
                foreach (var stat in stats)
                {
                    // The Contains check on selectedActivities stops the same activity from being
                    // added twice.
                    if (Operator.ActivityNames != null && Operator.ActivityNames.Length > 0 && Operator.ActivityNames.Contains(stat.Name) && !selectedActivities.Contains(stat))
                    {
                        selectedActivities.Add(stat);
                    }
                    // Every stat is listed whether checked or not, in GetStats order, with the
                    // highest case count first.
                    activities.Add(stat);
                }

                SelectedActivities = selectedActivities;
                Activities = activities;
            }
        }

        /// <summary>
        /// Maps each row to an ActivityInfo by column name and returns null for a null table, which
        /// the caller treats as nothing to load.
        /// </summary>
        private List<ActivityInfo> GetStats(DataTable data)
        {
            if (data != null)
            {
                List<ActivityInfo> resultList = new List<ActivityInfo>();
                foreach (DataRow dataRow in data.Rows)
                {
                    ActivityInfo info = new ActivityInfo()
                    {
                        Name = dataRow.Field<string>("Activity") ?? "",
                        CaseCount = dataRow.Field<long>("CaseCount"),
                        CasePercent = dataRow.Field<double>("CasePercent") * 100.0,
                        HexColor = dataRow.Field<string>("Color")
                    };
                    resultList.Add(info);
                }
                // OrderByDescending is stable, so activities with equal case counts keep their row
                // order.
                resultList = resultList.OrderByDescending(s => s.CaseCount).ToList();

                return resultList;
            }

            return null;
        }

        /// <summary>
        /// Appends without clearing, which is why it runs only on the first render.
        /// </summary>
        private void SetValidSeverity()
        {
            ValidSeverity.Add(SeverityEnum.High);
            ValidSeverity.Add(SeverityEnum.Low);
            ValidSeverity.Add(SeverityEnum.Medium);
        }

        /// <summary>
        /// Stores the operator and its serialized settings on the wrapper, so Settings matches the
        /// latest edit; every handler calls this after changing a field.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Null args are ignored and nothing is saved. Otherwise the names replace ActivityNames in
        /// the given order. An empty selection saves an empty array, which the validator rejects.
        /// </summary>
        private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
        {
            try
            {
                if (args != null)
                {
                    Operator.ActivityNames = args.Select(a => a.Name).ToArray();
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
                // Parses by enum name, so "Medium" sets Medium; text that does not parse leaves
                // the severity unchanged and skips the save.
                if (!string.IsNullOrEmpty(args) && Enum.TryParse(args, out SeverityEnum value))
                {
                    Operator.Severity = value;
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
                // A non-null value is formatted to a string. A null args or value clears the name
                // to empty, which the validator rejects. Both paths save.
                if (args != null && args.Value != null)
                {
                    Operator.RuleGroupName = $"{args.Value}";
                }
                else
                {
                    Operator.RuleGroupName = string.Empty;
                }

                SaveOperator();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (Operator == null)
            {
                return;
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "form-group tw-col-span-2");
            __builder.AddMarkupContent(4, "<label>Rule Group Name</label>\r\n            ");
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "type", "text");
            __builder.AddAttribute(7, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            __builder.AddAttribute(8, "value", Operator.RuleGroupName);
            __builder.AddAttribute(9, "onchange", EventCallback.Factory.Create(this, new Action<ChangeEventArgs>(HandleOnRuleNameChanged)));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(10, "\r\n        ");

            __builder.OpenElement(11, "div");
            __builder.AddMarkupContent(12, "<label>Severity</label>");
            if (ValidSeverity != null && ValidSeverity.Any())
            {
                // Each option's text is the enum name, which matches the Value passed from
                // Operator.Severity.ToString() and the string parsed back in
                // HandleOnSeverityChanged.
                RenderFragment severityOptions = optionBuilder =>
                {
                    foreach (var severity in ValidSeverity)
                    {
                        optionBuilder.OpenElement(17, "option");
                        optionBuilder.AddContent(18, severity);
                        optionBuilder.CloseElement();
                    }
                };

                __builder.OpenComponent<SuperSelect<string>>(13);
                __builder.AddComponentParameter(14, "Value", Operator.Severity.ToString());
                __builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create(this, new Action<string>(HandleOnSeverityChanged)));
                __builder.AddComponentParameter(16, "ChildContent", severityOptions);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.CloseElement();

            if (Activities != null)
            {
                // Renders each checklist entry as an ActivityInfoItem for that activity.
                RenderFragment<ActivityInfo> activityTemplate = item => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ActivityInfoItem>(26);
                    itemBuilder.AddComponentParameter(27, "Info", item);
                    itemBuilder.CloseComponent();
                };

                __builder.OpenComponent<SuperChecklistContainer<ActivityInfo>>(19);
                __builder.AddComponentParameter(20, "Title", "Activity Attribute Values");
                __builder.AddComponentParameter(21, "Items", (IEnumerable<ActivityInfo>)Activities);
                __builder.AddComponentParameter(22, "SelectedItems", SelectedActivities);
                __builder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create(this, new Action<IEnumerable<ActivityInfo>>(HandleOnSelectedActivitiesChanged)));
                __builder.AddComponentParameter(24, "Loading", Loading);
                __builder.AddComponentParameter(25, "ChildTemplate", activityTemplate);
                __builder.CloseComponent();
            }
        }
    }
}
