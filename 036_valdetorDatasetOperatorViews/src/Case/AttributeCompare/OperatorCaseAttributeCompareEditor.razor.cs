/*
 * Builds, in code, a Blazor form for editing an OperatorCaseAttributeCompare. It has text inputs
 * for the new attribute name and a compare value, and selects for a case table column and a
 * CompareMethodEnum member. OnInitialized fills both option lists and takes the operator from
 * DatasetOperatorEditorWrapper or creates an empty one; rendering waits until Operator is set.
 * Each handler changes one property, writes the operator and its settings string back to the
 * wrapper through SaveOperator, then awaits AutoGenerateTitle. When ValidateInputSettings runs,
 * OperatorCaseAttributeCompareValidator requires all four properties to be present and non-empty.
 */
namespace valdetor.DatasetOperatorViews.Case.AttributeCompare;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using System;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Super.Components.Select;
using System.Collections.Generic;
using FluentValidation;
using System.Linq;
using valdetor.Engine.Types;
using valdetor.ComponentBus;
using System.Threading.Tasks;

public class OperatorCaseAttributeCompareEditor : ValdetorDatasetOperatorEditorBase
{
  private const string TextInputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

  private OperatorCaseAttributeCompare Operator { get; set; }

  private OperatorCaseAttributeCompareValidator Validator { get; set; }

  /// <summary>
  /// Stays null if the case view or its column list is null, and then the column select is hidden.
  /// </summary>
  public List<string> ValidColumnNames { get; set; }

  /// <summary>
  /// Holds every enum member once initialization has run.
  /// </summary>
  public List<CompareMethodEnum> ValidCompareMethods { get; set; }

  protected override void OnInitialized()
  {
    try
    {
      SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
  {
    this.SetValidColumnNames(caseView);
    this.SetValidCompareMethods();

    Validator = new OperatorCaseAttributeCompareValidator();

    // Null when the wrapper has no operator or one of another type; a blank operator then takes
    // its place.
    Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseAttributeCompare;
    if (Operator == null)
    {
      Operator = new OperatorCaseAttributeCompare();
    }
  }

  public override void ValidateInputSettings()
  {
    try
    {
      // Rebuilt on each run, and NotifyParent receives true only when no rule failed.
      ValidationErrorMessages = new List<string>();
      var validationResult = Validator.Validate(Operator);
      if (!validationResult.IsValid)
      {
        ValidationErrorMessages.AddRange(validationResult.Errors.Select(failure => failure.ErrorMessage));
      }
      NotifyParent(!ValidationErrorMessages.Any());
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  private void SetValidColumnNames(SuperCaseView caseView)
  {
    if (caseView != null)
    {
      // The cast to SuperTable is what exposes ColumnList.
      var columns = ((SuperTable)caseView.Log.CaseTable).ColumnList;
      if (columns != null)
      {
        // Hidden columns and the case id column are left out. For example, with columns CaseId
        // (the case id), A (hidden) and B, the list is just ["B"].
        ValidColumnNames = columns.Where(c => c.Hidden == false && c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName).Select(c => (c.ColumnName)).ToList();
      }
    }
  }

  private void SetValidCompareMethods()
  {
    // Enum.GetValues returns the members sorted by underlying value, and that order becomes the
    // order of the select's options.
    ValidCompareMethods = System.Enum.GetValues(typeof(CompareMethodEnum)).Cast<CompareMethodEnum>().ToList();
  }

  private void SaveOperator()
  {
    DatasetOperatorEditorWrapper.Operator = Operator;
    DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
  }

  private async Task HandleOnColumnNameChanged(string value)
  {
    try
    {
      // The value is stored as given, even when it is null or empty; the validator's ColumnName
      // rule reports that case later.
      Operator.ColumnName = value;
      SaveOperator();
      await AutoGenerateTitle();
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  private async Task HandleOnCompareMethodChanged(string value)
  {
    try
    {
      // The options show member names, so TryParse maps the text back to a member; text that does
      // not parse leaves the operator and the wrapper unchanged.
      if (Enum.TryParse(value, out CompareMethodEnum enumValue))
      {
        Operator.CompareMethod = enumValue;
        SaveOperator();
        await AutoGenerateTitle();
      }
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  private async Task HandleOnCompareValueChanged(ChangeEventArgs args)
  {
    try
    {
      if (args != null)
      {
        if (args.Value != null)
        {
          // Kept as the raw event object rather than converted to a string as NewAttributeName is,
          // so rendering and validation see that object.
          Operator.CompareValue = args.Value;
          SaveOperator();
          await AutoGenerateTitle();
        }
      }
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
  {
    try
    {
      if (args != null)
      {
        if (args.Value != null)
        {
          Operator.NewAttributeName = $"{args.Value}";
          SaveOperator();
          await AutoGenerateTitle();
        }
      }
    }
    catch (Exception ex)
    {
      this.RaiseException(ex);
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    if (Operator == null)
    {
      return;
    }

    builder.OpenElement(0, "div");
    builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name:</label>");
    builder.OpenElement(2, "input");
    builder.AddAttribute(3, "type", "text");
    builder.AddAttribute(4, "class", TextInputCssClass);
    builder.AddAttribute(5, "id", "newAttributeName");
    builder.AddAttribute(6, "value", Operator.NewAttributeName);
    builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
    builder.CloseElement();
    builder.CloseElement();

    if (ValidColumnNames != null)
    {
      builder.OpenElement(8, "div");
      builder.AddMarkupContent(9, "<span>Column Name</span>");
      builder.OpenComponent<SuperSelect<string>>(10);
      builder.AddComponentParameter(11, "Value", Operator.ColumnName);
      builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnColumnNameChanged));
      builder.AddAttribute(13, "ChildContent", (RenderFragment)(options =>
      {
        foreach (var columnName in ValidColumnNames)
        {
          options.OpenElement(14, "option");
          options.AddContent(15, columnName);
          options.CloseElement();
        }
      }));
      builder.CloseComponent();
      builder.CloseElement();
    }

    if (ValidCompareMethods != null)
    {
      // The list holds every defined member, so only a value outside the enum's defined members
      // falls back to an empty selection.
      var selectedMethod = ValidCompareMethods.Contains(Operator.CompareMethod) ? Operator.CompareMethod.ToString() : "";

      builder.OpenElement(16, "div");
      builder.AddMarkupContent(17, "<span>Compare Method</span>");
      builder.OpenComponent<SuperSelect<string>>(18);
      builder.AddComponentParameter(19, "Value", selectedMethod);
      builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnCompareMethodChanged));
      builder.AddAttribute(21, "ChildContent", (RenderFragment)(options =>
      {
        foreach (var compareMethod in ValidCompareMethods)
        {
          options.OpenElement(22, "option");
          // The member name becomes the option text and, since there is no value attribute, also
          // the option value that HandleOnCompareMethodChanged parses.
          options.AddContent(23, compareMethod);
          options.CloseElement();
        }
      }));
      builder.CloseComponent();
      builder.CloseElement();
    }

    // The compare value input is drawn whatever the lists hold; interpolation shows a null
    // CompareValue as an empty string.
    builder.OpenElement(24, "div");
    builder.AddMarkupContent(25, "<label for=\"compareValue\">Compare Value</label>");
    builder.OpenElement(26, "input");
    builder.AddAttribute(27, "type", "text");
    builder.AddAttribute(28, "class", TextInputCssClass);
    builder.AddAttribute(29, "id", "compareValue");
    builder.AddAttribute(30, "value", $"{Operator.CompareValue}");
    builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnCompareValueChanged));
    builder.CloseElement();
    builder.CloseElement();
  }
}

/// <summary>
/// Each rule stops at its first failure, so a null property yields one message, not two.
/// FluentValidation's NotEmpty also fails on whitespace-only strings and on a value type's default,
/// so a CompareMethod equal to the enum's default value counts as missing.
/// </summary>
internal class OperatorCaseAttributeCompareValidator : AbstractValidator<OperatorCaseAttributeCompare>
{
  public OperatorCaseAttributeCompareValidator()
  {
    RuleFor(f => f.ColumnName)
      .Cascade(CascadeMode.Stop)
      .NotNull()
      .NotEmpty();

    RuleFor(f => f.CompareMethod)
      .Cascade(CascadeMode.Stop)
      .NotNull()
      .NotEmpty();

    RuleFor(f => f.CompareValue)
      .Cascade(CascadeMode.Stop)
      .NotNull()
      .NotEmpty();

    RuleFor(f => f.NewAttributeName)
      .Cascade(CascadeMode.Stop)
      .NotNull()
      .NotEmpty();

  }
}
