using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;
using valdetor.Super.Components.Checklist;
using ChecklistItem = valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.ConformanceShouldNotExist
{
    /// <summary>
    /// Editor for the rule that flags cases containing activities that should not occur; edits the
    /// operator held by the wrapper and writes its settings back on every change.
    /// </summary>
    public class ConformanceShouldNotExistEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The ConformanceShouldNotExist operator that we are editing.
        /// </summary>
        private OperatorConformanceShouldNotExist Operator { get; set; }

        /// <summary>
        /// The valid severity options / values.
        /// </summary>
        private List<SeverityEnum> ValidSeverity { get; set; }

        /// <summary>
        /// FluenValidation validator.
        /// </summary>
        private ConformanceShouldNotExistValidator Validator { get; set; }

        /// <summary>
        /// The activities to include in the rule.
        /// </summary>
        private List<ChecklistItem.ActivityInfo> Activities { get; set; }

        /// <summary>
        /// The activities that are selected.
        /// </summary>
        private HashSet<ChecklistItem.ActivityInfo> SelectedActivities { get; set; }

        /// <summary>
        /// Flag indicating if we are loading.
        /// </summary>
        private bool Loading { get; set; }

        /// <summary>
        /// Override that is called when the editor is initialized. We need to cast to our filter  operator.
        /// </summary>
        protected override void OnInitialized()
        {
            this.ValidSeverity = new List<SeverityEnum>();
            this.Validator = new ConformanceShouldNotExistValidator();
            this.Activities = new List<ChecklistItem.ActivityInfo>();
            this.SelectedActivities = new HashSet<ChecklistItem.ActivityInfo>();
            // The cast yields null if the wrapper holds a different operator type; rendering then
            // shows nothing.
            this.Operator = this.DatasetOperatorEditorWrapper.Operator as OperatorConformanceShouldNotExist;
            // Stays true until the activity list has been computed in the background, so the
            // checklist can show its loading state.
            this.Loading = true;
        }

        /// <summary>
        /// Called when the component is done rendering.
        /// </summary>
        /// <param name="firstRender">If this the first rendering</param>
        /// <returns>Async task.</returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Runs only once, after the first render, so the page appears before the
                    // activity statistics are calculated.
                    this.SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidSeverity();

            // The activity calculation runs off the render thread, and the UI update is marshalled
            // back through InvokeAsync. Loading is cleared only after Activities and
            // SelectedActivities are filled, so the checklist never shows a partial list as loaded.
            RunOffRenderThread(() => SetValidActivityValues(caseView), () => Loading = false);
        }

        /// <summary>
        /// Validate the current settings are valid, ie do not let the user save the settings until they are valid.
        /// </summary>
        public override void ValidateInputSettings()
        {
            this.ValidationErrorMessages.Clear();
            ValidationResult result = Validator.Validate(this.Operator);
            if (!result.IsValid)
            {
                this.ValidationErrorMessages.AddRange(result.Errors.Select(e => e.ErrorMessage));
            }
            // The parent is told the settings are valid only when no error message is left, which
            // is what blocks saving.
            this.NotifyParent(ValidationErrorMessages.Any() ? false : true);

        }

        /// <summary>
        /// Method that sets the valid activity values that the outcome is driven off of.
        /// </summary>
        /// <param name="caseView">The caseView we are setting the default values based off of.</param>
        private void SetValidActivityValues(SuperCaseView caseView)
        {
            CalculatorActivityInfo calculator = new CalculatorActivityInfo();
            // Only the first table of the calculator result is read.
            DataTable data = calculator.Calculate(caseView).GetFirstTable();

            List<ChecklistItem.ActivityInfo> items = GetStats(data);

            // A null table gives no items, leaving the checklist empty rather than failing.
            if (items != null)
            {
                // Filled on local copies and then swapped in, so a render in progress never sees
                // the collections change under it.
                List<ChecklistItem.ActivityInfo> activities = new List<ChecklistItem.ActivityInfo>(this.Activities);
                HashSet<ChecklistItem.ActivityInfo> selectedActivities = new HashSet<ChecklistItem.ActivityInfo>(SelectedActivities, SelectedActivities.Comparer);
                foreach (ChecklistItem.ActivityInfo item in items)
                {
                    // Pre-selects items whose name is already stored in the operator, so reopening
                    // the editor restores the previous choice; stored names absent from the data
                    // are not shown.
                    if (
                        Operator.ActivityNames != null &&
                        Operator.ActivityNames.Length > 0 &&
                        Operator.ActivityNames.Contains(item.Name) &&
                        !selectedActivities.Contains(item))
                    {
                        selectedActivities.Add(item);
                    }
                    activities.Add(item);
                }

                SelectedActivities = selectedActivities;
                this.Activities = activities;
            }
        }

        /// <summary>
        /// Helper method to get the activity stats.
        /// </summary>
        /// <param name="data">DataTable with data we will be reading off of.</param>
        /// <returns>Returns a populated list of Activity Info if valid.</returns>
        private List<ChecklistItem.ActivityInfo> GetStats(DataTable data)
        {
            if (data != null)
            {
                List<ChecklistItem.ActivityInfo> items = new List<ChecklistItem.ActivityInfo>();

                foreach (DataRow row in data.Rows)
                {
                    ChecklistItem.ActivityInfo info = new ChecklistItem.ActivityInfo();

                    // A null activity name becomes an empty string so it can still be matched and
                    // listed.
                    info.Name = row.Field<string>("Activity") ?? "";
                    info.CaseCount = row.Field<long>("CaseCount");
                    // The stored fraction is scaled to a percentage, e.g. 0.25 becomes 25.
                    info.CasePercent = row.Field<double>("CasePercent") * 100;
                    info.HexColor = row.Field<string>("Color");

                    items.Add(info);
                }

                // Ranks activities so those present in the most cases come first, e.g. counts 40,
                // 12, 3.
                items = items.OrderByDescending(s => s.CaseCount).ToList();

                return items;
            }

            // Null, not an empty list, signals that there was no table; the caller checks for it.
            return null;
        }

        /// <summary>
        /// Set our valid severity values.
        /// </summary>
        private void SetValidSeverity()
        {
            // Only these three severities are offered, in this order.
            this.ValidSeverity.Add(SeverityEnum.High);
            this.ValidSeverity.Add(SeverityEnum.Medium);
            this.ValidSeverity.Add(SeverityEnum.Low);
        }

        /// <summary>
        /// Save our operator.
        /// </summary>
        private void SaveOperator()
        {
            this.DatasetOperatorEditorWrapper.Operator = this.Operator;
            // Settings are serialised on every change so the wrapper always holds the latest
            // state, even before validation passes.
            this.DatasetOperatorEditorWrapper.Settings = this.Operator.SaveSettingsToString();
        }

        private void HandleOnSelectedActivitiesChanged(IEnumerable<ChecklistItem.ActivityInfo> args)
        {
            try
            {
                if (args != null)
                {
                    // Stores only the names; the selection replaces the stored list entirely, and
                    // an empty selection leaves an empty array that the validator rejects.
                    this.Operator.ActivityNames = args.Select(a => a.Name).ToArray();
                    this.SelectedActivities = new HashSet<ChecklistItem.ActivityInfo>(args);
                    SaveOperator();
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private void HandleOnSeverityChanged(string args)
        {
            try
            {
                // Text that does not parse as a severity is ignored and the previous value kept.
                if (!string.IsNullOrEmpty(args) && Enum.TryParse(args, out SeverityEnum result))
                {
                    this.Operator.Severity = result;
                    SaveOperator();
                }
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        private void HandleOnRuleNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The value is formatted to a string, since the change event delivers it as an
                    // object.
                    this.Operator.RuleGroupName = $"{args.Value}";
                }
                else
                {
                    // A missing value clears the name; the validator then reports it as empty.
                    this.Operator.RuleGroupName = string.Empty;
                }
                SaveOperator();
            }
            catch (Exception exception)
            {
                this.RaiseException(exception);
            }
        }

        /// <summary>
        /// Renders the rule group name, the severity selection and the activity checklist.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders when the wrapper held a different operator type.
            if (this.Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-grid tw-grid-cols-3 tw-gap-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group tw-col-span-2");
            builder.AddMarkupContent(4, "<label>Rule Group Name</label>");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(8, "value", this.Operator.RuleGroupName);
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnRuleNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddMarkupContent(12, "<label>Severity</label>");
            if (this.ValidSeverity != null && this.ValidSeverity.Any())
            {
                builder.OpenComponent<SuperSelect<string>>(13);
                // The select works on strings, so the enum is passed by name and parsed back in
                // HandleOnSeverityChanged.
                builder.AddComponentParameter(14, "Value", this.Operator.Severity.ToString());
                builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnSeverityChanged));
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(optionBuilder =>
                {
                    foreach (SeverityEnum severity in this.ValidSeverity)
                    {
                        optionBuilder.OpenElement(17, "option");
                        // Option text is the enum name, which is what TryParse expects when the
                        // value comes back.
                        optionBuilder.AddContent(18, severity);
                        optionBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();

            if (this.Activities != null)
            {
                builder.OpenComponent<SuperChecklistContainer<ChecklistItem.ActivityInfo>>(19);
                builder.AddComponentParameter(20, "Title", "Activity Attribute Values");
                builder.AddComponentParameter(21, "Items", (IEnumerable<ChecklistItem.ActivityInfo>)this.Activities);
                builder.AddComponentParameter(22, "SelectedItems", this.SelectedActivities);
                builder.AddComponentParameter(23, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<ChecklistItem.ActivityInfo>>(this, HandleOnSelectedActivitiesChanged));
                // The checklist shows its loading state until the background activity calculation
                // finishes.
                builder.AddComponentParameter(24, "Loading", this.Loading);
                builder.AddAttribute(25, "ChildTemplate", (RenderFragment<ChecklistItem.ActivityInfo>)(item => itemBuilder =>
                {
                    itemBuilder.OpenComponent<ChecklistItem.ActivityInfoItem>(26);
                    itemBuilder.AddComponentParameter(27, "Info", item);
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
    }
}
