/*
 * Blazor editor for an operator that removes activities from a dataset. On initialization it loads
 * the activities valid for the wrapper's case view and reuses or creates the operator; in edit
 * mode it also copies the existing block's removal list. It renders a multi-select activities
 * dropdown bound both ways to the operator's RemoveActivities, and each selection change writes
 * the operator and its serialized settings back to the wrapper. Validation applies a
 * FluentValidation rule that requires a non-empty list and tells the parent whether it passed.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Activities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.DatasetOperatorViews.Activity.Remove;

public class RemoveActivitiesEditor : ValdetorDatasetOperatorEditorBase
{
    private OperatorRemoveActivities Operator { get; set; }

    public List<SuperActivityInfo> ValidActivities { get; private set; }

    private RemoveActivitiesValidator Validator { get; set; }

    #region Lifecycle Methods

    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception exc)
        {
            RaiseException(exc);
        }
    }

    private List<string> GetValidActivityNames()
    {
        // Yields null when ValidActivities is null; names that are null, empty or whitespace are
        // dropped.
        return this.ValidActivities?
            .Where(x => !string.IsNullOrWhiteSpace(x.ActivityName))
            .Select(x => x.ActivityName ?? "")  // double centainty on conversion here.
            .ToList();
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        SetValidActivityNames(caseView);

        Validator = new RemoveActivitiesValidator();
        // Reuses the operator the wrapper already holds so earlier edits are kept; a null wrapper
        // or an operator of another type falls back to a fresh instance.
        Operator = DatasetOperatorEditorWrapper?.Operator as OperatorRemoveActivities;
        if (Operator is null)
        {
            Operator = new OperatorRemoveActivities();
        }

        if (DatasetOperatorEditorWrapper?.SettingsViewState == ESettingsViewState.Edit)
        {
            if (DatasetOperatorEditorWrapper?.ExistingBlock?.Operator != null)
            {
                OperatorRemoveActivities existingOperator = DatasetOperatorEditorWrapper.ExistingBlock.Operator as OperatorRemoveActivities;
                // In edit mode the existing block's removal list replaces whatever the wrapper's
                // operator held.
                Operator.RemoveActivities = existingOperator.RemoveActivities;
            }
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // Recreated on every call so messages from an earlier run do not pile up.
            ValidationErrorMessages = new List<string>() ;

            ValidationResult result = Validator?.Validate(Operator);
            if (result?.IsValid == false)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
            }

            // The parent gets true only when no messages were collected, so a null validator or
            // null result also counts as valid.
            NotifyParent(ValidationErrorMessages.Any() == false);
        }
        catch (Exception exc)
        {
            RaiseException(exc);
        }
    }

    private void SetValidActivityNames(SuperCaseView caseView)
    {
        if (caseView != null)
        {
            ValidActivities = OperatorRemoveActivities.GetValidActivities(caseView).ToList();
        }
        else
        {
            ValidActivities = new List<SuperActivityInfo>();
        }
    }
    #endregion
    #region EventHandling
    /// <summary>
    /// The values argument is not read here; the operator's list is set by the
    /// SelectedItemNamesChanged callback, and this handler only persists the operator as it stands.
    /// </summary>
    private void HandleChange(string[] values)
    {
        SaveOperator();
    }

    private void SaveOperator()
    {
        DatasetOperatorEditorWrapper.Operator = Operator;

        // Settings holds the serialized form of the operator, so it must be refreshed together
        // with Operator to stay in step.
        DatasetOperatorEditorWrapper.Settings = Operator?.SaveSettingsToString();
    }
    #endregion
    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until initialization has filled ValidActivities.
        if (ValidActivities == null)
        {
            return;
        }

        builder.OpenComponent<ValdetorDropdownActivitiesMulti>(0);
        builder.AddComponentParameter(1, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        builder.AddComponentParameter(2, "LabelText", "Activities To Remove");
        builder.AddComponentParameter(3, "ValidActivityNames", GetValidActivityNames());
        builder.AddComponentParameter(4, "OnSelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, HandleChange));
        builder.AddComponentParameter(5, "SelectedItemNames", Operator.RemoveActivities);
        builder.AddComponentParameter(6, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, values => Operator.RemoveActivities = values));
        builder.CloseComponent();
    }
    #endregion
}

internal class RemoveActivitiesValidator : AbstractValidator<OperatorRemoveActivities>
{
    public RemoveActivitiesValidator()
    {
        // With the cascade stopped, a null list reports only the NotNull failure rather than also
        // a NotEmpty failure.
        RuleFor(f => f.RemoveActivities).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
    }
}
