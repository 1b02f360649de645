/*
 * Edits a case-group dataset operator: a filter list, a new attribute name, an event-attribute
 * flag, a boolean-group flag and, for non-boolean groups, a group name. Initialization takes the
 * operator from the wrapper, or creates one, and copies its values into the editor's properties.
 * Add mode keeps only the attribute name and resets the rest, while Edit mode copies everything.
 * The form inputs change only these properties. SaveOperator copies them back into the operator
 * and wrapper, and it runs on each filter change and at the start of validation. The filter and
 * form stay hidden until the first render completes.
 */
namespace valdetor.DatasetOperatorViews.Case.Logical;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator.Filter;
using FluentValidation;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

public class CaseGroupEditor : ValdetorDatasetOperatorEditorBase
{
    /// <summary>
    /// Either the wrapper's operator of this type or a new one. It holds the edited values only
    /// after SaveOperator has run.
    /// </summary>
    private OperatorCaseGroup Operator { get; set; }

    public SuperFilterList FilterList { get; private set; } = null;

    private CaseGroupValidator Validator { get; set; }

    /// <summary>
    /// Bound to the event-attribute checkbox. SaveOperator copies it into the operator.
    /// </summary>
    public bool IsEventAttribute { get; set; }

    /// <summary>
    /// Defaults to true, which hides the group-name input. Clearing it in the form shows that input
    /// on the next render.
    /// </summary>
    public bool TrueFalseGroup { get; set; } = true;

    public bool Ready { get; private set; } = false;

    /// <summary>
    /// Gets called by the framework when the class is initialized
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // OnInitialized routine

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        Validator = new CaseGroupValidator();
        // A missing operator, or one of a different type, casts to null and is swapped for a
        // default instance.
        Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseGroup;
        FilterList = new SuperFilterList();
        if (Operator == null)
            Operator = new OperatorCaseGroup();

        // For any view state other than Add or Edit, the properties keep their initializer values:
        // null names, false event flag and true boolean group.
        switch (DatasetOperatorEditorWrapper.SettingsViewState)
        {
            // Even for a new operator the attribute name is read from it, so a default name set by
            // the operator carries into the input.
            case ESettingsViewState.Add:
                NewAttributeName = Operator.NewAttributepName;
                GroupName = null;
                IsEventAttribute = false;
                TrueFalseGroup = true;
                break;
            case ESettingsViewState.Edit:
                NewAttributeName = Operator.NewAttributepName;
                GroupName = Operator.GroupName;
                IsEventAttribute = Operator.IsEventAttribute;
                TrueFalseGroup = Operator.TrueFalseGroup;
                break;
        }
        // Empty or whitespace settings leave the filter list empty rather than attempting to load
        // it.
        if (!string.IsNullOrWhiteSpace(Operator.FilterListSettings))
            FilterList.LoadSettingsFromText(Operator.FilterListSettings);
    } // SetDefaultValuesOnInitialized routine

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // BuildRenderTree returns early until this is set, so the first render is blank and
            // the re-render queued here draws the form.
            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    } // OnAfterRenderAsync method

    /// <summary>
    /// Gets or sets the NewAttributeName input
    /// </summary>
    public string NewAttributeName { get; set; } = null;

    /// <summary>
    /// This routine is called when the parent of the editor need to be checked
    /// for valid settings between the values set in the editor
    /// </summary>
    public override void ValidateInputSettings()
    {
        try
        {
            // Saving comes first so the validator checks the values currently typed into the form,
            // not what the operator held earlier. As a side effect, the wrapper is updated even
            // when validation then fails.
            SaveOperator();
            ValidationErrorMessages = new List<string>();
            // CaseGroupValidator has no rules, so the result is valid and the parent is told the
            // settings are valid.
            var result = Validator.Validate(Operator);
            if (!result.IsValid)
            {
                ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
            }
            NotifyParent(ValidationErrorMessages.Any() == false);
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // ValidateInputSettings routine

    /// <summary>
    /// Gets or sets the GroupName input
    /// </summary>
    public string GroupName { get; set; } = null;

    /// <summary>
    /// Copies every editor property into the operator. This includes GroupName, which is saved even
    /// when the boolean-group box hides its input.
    /// </summary>
    private void SaveOperator()
    {
        Operator.FilterList = FilterList;
        // The list is serialized into FilterListSettings, the same text
        // SetDefaultValuesOnInitialized loads when the editor is opened again.
        Operator.FilterListSettings = FilterList.SaveSettingsToString();

        Operator.NewAttributepName = NewAttributeName;
        Operator.TrueFalseGroup = TrueFalseGroup;
        Operator.IsEventAttribute = IsEventAttribute;
        Operator.GroupName = GroupName;

        // The wrapper receives the operator and its full serialized settings only after all fields
        // are set, so the settings text matches the operator.
        DatasetOperatorEditorWrapper.Operator = (IEnrichmentOperator)Operator;
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    } // SaveOperator method

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            // Form edits are also written to the operator here, since saving takes every current
            // property and not just the filter list.
            FilterList = filterList;
            SaveOperator();
            await AutoGenerateTitle();
        }
        catch (Exception error)
        {
            RaiseException(error);
        }
    } // HandleOnFilterListChanged routine

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Operator == null || !Ready)
            return;

        builder.OpenComponent<SuperFilter>(0);
        builder.AddComponentParameter(1, "Filters", FilterList);
        builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
        builder.CloseComponent();

        // attribute name and event attribute option
        builder.OpenElement(4, "div");
        // Lays the attribute-name input and the event checkbox side by side, aligned along their
        // bottom edge.
        builder.AddAttribute(5, "class", "tw-flex tw-items-end tw-gap-4");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-flex-grow");
        builder.AddMarkupContent(8, "<label for=\"newAttributeName\">New Attribute Name:</label>\r\n            ");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "type", "text");
        builder.AddAttribute(11, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
        builder.AddAttribute(12, "id", "newAttributeName");
        builder.AddAttribute(13, "value", BindConverter.FormatValue(NewAttributeName));
        // The binder assigns NewAttributeName on change and the component re-renders. The operator
        // itself is updated only at the next save.
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewAttributeName = value, NewAttributeName));
        // Tells the renderer that this binding updates the value attribute, so the browser's own
        // copy of the text is kept in sync.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\r\n        ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "form-check tw-pb-2");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "class", "form-check-input");
        builder.AddAttribute(21, "checked", BindConverter.FormatValue(IsEventAttribute));
        builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => IsEventAttribute = value, IsEventAttribute));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n            ");
        builder.AddMarkupContent(24, "<label class=\"form-check-label\">Create Event Attribute</label>");
        builder.CloseElement();

        builder.CloseElement();

        // boolean group option
        builder.OpenElement(25, "div");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "form-check");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "type", "checkbox");
        builder.AddAttribute(30, "class", "form-check-input");
        builder.AddAttribute(31, "checked", BindConverter.FormatValue(TrueFalseGroup));
        // Changing this checkbox re-renders the component, which adds or removes the group-name
        // block below.
        builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => TrueFalseGroup = value, TrueFalseGroup));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n            ");
        builder.AddMarkupContent(34, "<label class=\"form-check-label\">Boolean Group</label>");
        builder.CloseElement();
        builder.CloseElement();

        // group name, only for non boolean groups
        if (!TrueFalseGroup)
        {
            builder.OpenElement(35, "div");
            builder.AddMarkupContent(36, "<label>Group Name:</label>\r\n            ");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(40, "value", BindConverter.FormatValue(GroupName));
            // The group name is stored in GroupName when the input changes and reaches the
            // operator at the next SaveOperator call.
            builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => GroupName = value, GroupName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
    } // BuildRenderTree method
} // CaseGroupEditor class
