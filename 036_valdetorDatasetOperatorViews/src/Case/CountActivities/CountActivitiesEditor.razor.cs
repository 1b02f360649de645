/*
 * Provides a Blazor editor for an activity-counting operator: a filter list, a new attribute name
 * and a set of activity names chosen from the case view. OnInitialized creates the filter list and
 * the validator, takes the wrapper's operator or a new one, then fills the activity choices,
 * restores saved filter settings and saves the operator back to the wrapper. Filter changes are
 * saved at once and regenerate the title. Name and activity edits only change the operator, and
 * they reach the wrapper when ValidateInputSettings saves before validating.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.CountActivities
{
    public class CountActivitiesEditor:
        ValdetorDatasetOperatorEditorBase
    {
        private OperatorCountActivities Operator { get; set; }

        private CountActivitiesValidator Validator { get; set;}

        public List<string> ValidActivityNames { get; set; }

        public SuperFilterList FilterList { get; private set; }

        #region "Lifecycle Hooks"
        protected override void OnInitialized()
        {
            try
            {
                FilterList = new SuperFilterList();
                Validator = new CountActivitiesValidator();

                // Must be set before SetDefaultValuesOnInitialized, which reads Operator and calls
                // SaveOperator.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorCountActivities ?? new OperatorCountActivities();
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            SetValidActivityNames(caseView);

            if (Operator.FilterList != null)
            {
                // Rebuilds the editor's filter list from the operator's serialized filter settings
                // so the filter component opens with the saved filters.
                FilterList.LoadSettingsFromText(Operator.FilterListSettings);
            }

            // Writes the operator to the wrapper even without any edit, so a newly created
            // operator is stored from the start.
            SaveOperator();
        }
        #endregion

        public override void ValidateInputSettings()
        {
            try
            {
                // Saving first matters because the name and activity callbacks in BuildRenderTree
                // change the operator without saving; validation then checks exactly what the
                // wrapper holds.
                SaveOperator();

                ValidationErrorMessages = new List<string>();
                ValidationResult validationResults = Validator.Validate(Operator);

                if (!validationResults.IsValid)
                {
                    ValidationErrorMessages.AddRange(
                        validationResults.Errors.Select(failure => failure.ErrorMessage)
                    );
                }

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            // With a null case view the list stays null and the activity dropdown is not rendered.
            if (caseView != null)
            {
                var activities = caseView.GetAllActivities(false);
                ValidActivityNames = activities.ToList();
            }
        }

        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // The editor and the operator end up sharing the same filter list instance passed
                // back by the filter component.
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator != null)
            {
                builder.OpenComponent<SuperFilter>(0);
                builder.AddComponentParameter(1, "Filters", FilterList);
                builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
                builder.AddComponentParameter(3, "OnFiltersChanged",
                    EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputText>(4);
                builder.AddComponentParameter(5, "LabelText", "New Attribute Name");
                builder.AddComponentParameter(6, "Value", Operator.NewAttributeName);
                builder.AddComponentParameter(7, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { Operator.NewAttributeName = value; }));
                builder.CloseComponent();

                // The dropdown appears only after SetValidActivityNames has built the list.
                if (ValidActivityNames != null)
                {
                    builder.OpenComponent<ValdetorDropdownTextMulti>(8);
                    builder.AddComponentParameter(9, "LabelText", "Activity Names");
                    builder.AddComponentParameter(10, "Items", ValidActivityNames);
                    builder.AddComponentParameter(11, "SelectedItems", Operator.ActivityNames);
                    builder.AddComponentParameter(12, "SelectedItemsChanged",
                        EventCallback.Factory.Create<string[]>(this, values => { Operator.ActivityNames = values; }));
                    builder.CloseComponent();
                }
            }
        }
    }

    internal class CountActivitiesValidator : AbstractValidator<OperatorCountActivities>
    {
        public CountActivitiesValidator()
        {
            // Each rule stops at its first failure; NotEmpty rejects a null or empty ActivityNames
            // array and a null or empty NewAttributeName.
            RuleFor(f => f.ActivityNames).Cascade(CascadeMode.Stop)
                .NotEmpty();

            RuleFor(f => f.NewAttributeName).Cascade(CascadeMode.Stop)
                .NotEmpty();
        }
    }
}
