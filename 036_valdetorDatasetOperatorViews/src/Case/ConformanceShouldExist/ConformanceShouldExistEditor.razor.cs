/*
 * Builds the editor panel for a conformance rule that needs a rule group name, a severity and a
 * set of activity names. OnInitialized casts the wrapper's operator and starts with empty lists
 * and the loading flag set. After the first render, the activity statistics are calculated from
 * the case view and turned into checklist items, and names already stored on the operator are
 * pre-selected. Each input handler writes its value onto the shared Operator and then calls
 * SaveOperator, so the wrapper always holds the current operator and its serialized settings.
 * ValidateInputSettings runs the validator and tells the parent whether the settings are valid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using valdetor.Super.Components.Checklist;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.ConformanceShouldExist
{
    public class ConformanceShouldExistEditor : ValdetorDatasetOperatorEditorBase
    {
        private OperatorConformanceShouldExist Operator { get; set; }

        private List<SeverityEnum> ValidSeverity { get; set; }

        private ConformanceShouldExistValidator Validator { get; set; }

        private List<ActivityInfo> Activities { get; set; }

        private HashSet<ActivityInfo> SelectedActivities { get; set; }

        private bool Loading { get; set; }

        protected override void OnInitialized()
        {
            ValidSeverity = new List<SeverityEnum>();
            Validator = new ConformanceShouldExistValidator();
            Activities = new List<ActivityInfo>();
            SelectedActivities = new();

            // The `as` cast yields null for any other operator type, and BuildRenderTree then
            // renders nothing.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceShouldExist;
            Loading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The calculation and default values are set up only once, on the first render,
            // because SetDefaultValuesOnInitialized appends to the lists.
            if (firstRender)
            {
                try
                {
                    SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
                    // Yields once before asking for a re-render; exceptions from either step go to
                    // RaiseException instead of escaping the render cycle.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidSeverity();

            // The activity list is computed off the render thread so the panel can show its
            // loading state; the UI refresh is marshalled back through InvokeAsync.
            // Runs once per editor, after the first render; Activities is appended to, not
            // cleared, so a second call would duplicate every entry. A failed calculation is shown
            // as an error instead of a checklist that keeps showing as loading.
            RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
        }

        public override void ValidateInputSettings()
        {
            // Messages from earlier runs are cleared first, so the list only ever reflects the
            // current operator state.
            ValidationErrorMessages.Clear();
            ValidationResult errorCheck = Validator.Validate(Operator);

            if (!errorCheck.IsValid)
            {
                ValidationErrorMessages.AddRange(errorCheck.Errors.Select(e => e.ErrorMessage));
            }

            // Passes true to the parent only when the validator produced no messages.
            NotifyParent(ValidationErrorMessages.Any() == false);
        }

        private void SetValidActivityValues(SuperCaseView caseView)
        {
            CalculatorActivityInfo ai = new();
            // Only the first table of the calculator result is read.
            DataTable data = ai.Calculate(caseView).GetFirstTable();

            List<ActivityInfo> aiItems = GetStats(data);
            // A null result from GetStats leaves both collections untouched.
            if (aiItems != null)
            {
                // Filled on local copies and then swapped in, so a render in progress never sees
                // the collections change under it.
                List<ActivityInfo> activities = new(Activities);
                // The copy keeps the original set's comparer, so membership checks behave the same
                // as on the set it replaces.
                HashSet<ActivityInfo> selectedActivities = new(SelectedActivities, SelectedActivities.Comparer);
                foreach (ActivityInfo item in aiItems)
                {
                    // Pre-selects items whose name is already saved on the operator; with
                    // ActivityNames ["A","C"] and rows A, B, C, all three are listed and A and C
                    // are checked.
                    if (Operator.ActivityNames != null && Operator.ActivityNames.Length > 0 && Operator.ActivityNames.Contains(item.Name) && selectedActivities.Contains(item) == false)
                    {
                        selectedActivities.Add(item);
                    }

                    activities.Add(item);
                }

                SelectedActivities = selectedActivities;
                Activities = activities;
            }
        }

        /// <summary>
        /// Maps each row of the activity table to an ActivityInfo; returns null for a null table
        /// and an empty list for a table with no rows.
        /// </summary>
        private List<ActivityInfo>? GetStats(DataTable data)
        {
            if (data != null)
            {
                List<ActivityInfo> activityInfo = new List<ActivityInfo>();
                foreach (DataRow row in data.Rows)
                {
                    activityInfo.Add(new ActivityInfo()
                    {
                        Name = row.Field<string>("Activity") ?? "",
                        CaseCount = row.Field<long>("CaseCount"),
                        CasePercent = row.Field<double>("CasePercent") * 100,
                        HexColor = row.Field<string>("Color"),
                    });
                }

                // Sorts by case count, highest first, so counts 3, 40 and 12 are listed as 40, 12,
                // 3; OrderByDescending is stable, so equal counts keep their row order.
                activityInfo = activityInfo.OrderByDescending(s => s.CaseCount).ToList();

                return activityInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The add order (High, Low, Medium) is the order the options appear in the dropdown.
        /// Calling this again would add each entry a second time.
        /// </summary>
        private void SetValidSeverity()
        {
            ValidSeverity.Add(SeverityEnum.High);
            ValidSeverity.Add(SeverityEnum.Low);
            ValidSeverity.Add(SeverityEnum.Medium);
        }

        private void SaveOperator()
        {
            // Writes back both the operator object and its serialized settings, so the two stay in
            // step after every edit.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private void HandleOnSelectedActivitiesChanged(IEnumerable<ActivityInfo> args)
        {
            try
            {
                // A null selection is ignored. An empty selection is stored as an empty name
                // array, which the validator then rejects.
                if (args != null)
                {
                    // The saved names follow the order of the items the checklist passes in.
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

        private void HandleOnSeverityChanged(string? args)
        {
            try
            {
                // Empty strings and text that does not parse to a SeverityEnum are ignored,
                // leaving the current severity and saved settings as they were.
                if (!string.IsNullOrEmpty(args) && Enum.TryParse<SeverityEnum>(args, out SeverityEnum severity))
                {
                    Operator.Severity = severity;
                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void HandleOnRuleNameChanged(ChangeEventArgs? args)
        {
            try
            {
                // A cleared or missing value is stored as an empty string and still saved, which
                // the validator then reports.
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

        /// <summary>
        /// The layout is a three-column grid: the rule name input spans two columns and the
        /// severity select takes the third.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "form-group tw-col-span-2");
                builder.AddMarkupContent(4, "<label>Rule Group Name</label>");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "text");
                builder.AddAttribute(7, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(8, "value", Operator.RuleGroupName);
                builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnRuleNameChanged));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(11, "div");
                builder.AddMarkupContent(12, "<label>Severity</label>");
                // The select is drawn only when severities exist; otherwise only its label is
                // shown.
                if (ValidSeverity != null && ValidSeverity.Any())
                {
                    builder.OpenComponent<SuperSelect<string>>(13);
                    builder.AddComponentParameter(14, "Value", Operator.Severity.ToString());
                    builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnSeverityChanged));
                    builder.AddAttribute(16, "ChildContent", (RenderFragment)(optionsBuilder =>
                    {
                        foreach (SeverityEnum severity in ValidSeverity)
                        {
                            optionsBuilder.OpenElement(17, "option");
                            // Each option's text is the enum name, which is the text
                            // HandleOnSeverityChanged parses back.
                            optionsBuilder.AddContent(18, severity);
                            optionsBuilder.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();

                if (Activities != null)
                {
                    builder.OpenComponent<SuperChecklistContainer<ActivityInfo>>(19);
                    builder.AddComponentParameter(20, "Title", "Activity Attribute Values");
                    builder.AddComponentParameter(21, "Items", (IEnumerable<ActivityInfo>)Activities);
                    builder.AddComponentParameter(22, "SelectedItems", SelectedActivities);
                    builder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ActivityInfo>>(this, HandleOnSelectedActivitiesChanged));
                    // Passes the loading flag, so the checklist shows its loading state until the
                    // activity calculation finishes.
                    builder.AddComponentParameter(24, "Loading", Loading);
                    builder.AddAttribute(25, "ChildTemplate", (RenderFragment<ActivityInfo>)(item => itemBuilder =>
                    {
                        itemBuilder.OpenComponent<ActivityInfoItem>(26);
                        itemBuilder.AddComponentParameter(27, "Info", item);
                        itemBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
        }
    }
}
