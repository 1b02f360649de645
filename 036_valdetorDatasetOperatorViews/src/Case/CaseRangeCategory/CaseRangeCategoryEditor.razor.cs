/*
 * Renders and edits an operator that sorts records into named numeric-range categories, each
 * defined by one or two comparisons against a chosen attribute. On initialization the editor loads
 * the operator from the wrapper, wraps each category in a row with a fresh Guid, and records those
 * Guids in RuleIdOrder. Drag-and-drop reorder events arrive over the session bus and rebuild
 * RuleIdOrder. Field edits change the wrapped CategoryRangeItem objects in place. Only when
 * validation runs is the operator's CategoryList rebuilt in RuleIdOrder order and written back to
 * the wrapper, together with its serialized settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Enrichment.Operators.Lookup;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Select;

namespace valdetor.DatasetOperatorViews.Case.CaseRangeCategory
{
    public class CaseRangeCategoryEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Shared Tailwind class string for the text input, the selects and the first number input;
        /// the name box and the Value2 input use their own classes.
        /// </summary>
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// Static markup placed at the start of every row: a draggable span carrying the
        /// block-drag-handle class, which wraps an SVG icon.
        /// </summary>
        private const string DragHandleMarkup = "<span class=\"tw-cursor-move block-drag-handle tw-pr-1\" draggable=\"true\"><svg class=\"fill-current tw-text-bodytext tw-text-opacity-50 hover:tw-text-opacity-100\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"black\" width=\"24px\" height=\"24px\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path><path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg></span>\r\n                            ";

        /// <summary>
        /// The operator being edited, taken from the wrapper or newly created; the renderer draws
        /// nothing while it is null.
        /// </summary>
        private OperatorCaseRangeCategory Operator { get; set; }

        private CaseRangeCategoryValidator Validator { get; set; }

        /// <summary>
        /// Options offered in both compare-method selects of every row.
        /// </summary>
        public List<CompareMethodEnum> ValidCompareMethods { get; private set; }

        /// <summary>
        /// Attribute names for the Attribute Name select; that select is rendered only when this
        /// list is non-null.
        /// </summary>
        public List<string> ValidAttributeNames { get; private set; }

        [Inject] public required ISessionBus SessionBus { get; set; }
        [Inject] public required IJSRuntime JSRuntime { get; set; }
        [Inject] public required DragReorderService ReorderService { get; set; }

        /// <summary>
        /// Generated once per component instance. It serves as the list container's id and
        /// data-list-id, and reorder events are accepted only when their ListId equals it.
        /// </summary>
        private string ContainerId { get; set; }
        /// <summary>
        /// Holds the id returned by the session bus subscription for reorder events.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// One flag for the whole editor that records the outcome of the most recent CompareMethod2
        /// change in any row; the Value2 input's disabled state is computed per row instead.
        /// </summary>
        public bool EnableValue2 { get; private set; }

        /// <summary>
        /// The current display order of rows, as their Guids; CommitRulesToOperator follows this
        /// order when it rebuilds the operator's category list.
        /// </summary>
        private List<Guid> RuleIdOrder { get; set; }

        /// <summary>
        /// The rows that are rendered, in the order they were added; reordering changes
        /// RuleIdOrder, not this list.
        /// </summary>
        private List<DraggableCategoryRangeItem> CategoryRangeItemList { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (string.IsNullOrEmpty(ContainerId))
                {
                    ContainerId = $"{Guid.NewGuid()}";
                }
                
                // The subscription must exist before any reorder event can arrive; every editor on
                // the bus receives every event, which is why the handler filters by ContainerId.
                SubscriptionIds = new List<Guid>
                {
                    SessionBus.Subscribe<SortableJSEvent>(x => { HandleReorderActivities(x); })
                };                
                // RuleIdOrder has to be created before SetDefaultValuesOnInitialized, because
                // SetCategoryList appends to it; with the two steps swapped that call would throw
                // on a null list.
                RuleIdOrder = new List<Guid>();

                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        /// <summary>
        /// The sortable behaviour is attached only on the first render, once the element whose id
        /// is ContainerId exists in the page.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await ReorderService.Create(ContainerId);
            }            
        }

        /// <summary>
        /// Replaces RuleIdOrder with the order reported by a reorder event for this editor's list.
        /// Entries that do not parse as Guids are skipped. If ListData were ["a1…", "x", "b2…"],
        /// for example, only the two Guids would remain, in that order. Rows carry their Guid in
        /// data-id, so ids from this list parse normally.
        /// </summary>
        private void HandleReorderActivities(SortableJSEvent args)
        {
            try
            {
                // Events for other lists are ignored, so several editors can share the bus without
                // disturbing each other's order.
                if (ContainerId == args.ListId)
                {
                    RuleIdOrder.Clear();
                    foreach (var item in args.ListData)
                    {
                        if (Guid.TryParse(item, out var guid))
                        {
                            RuleIdOrder.Add(guid);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Loads the lookup lists and validator, then takes the wrapper's operator when it is an
        /// OperatorCaseRangeCategory, falling back to a new one otherwise. It then builds the
        /// draggable rows from that operator's category list.
        /// </summary>
        protected override void SetDefaultValuesOnInitialized(valdetor.Engine.Model.Super.SuperCaseView caseView)
        {
            ValidCompareMethods = OperatorCaseRangeCategory.GetValidCompareMethods().ToList();
            ValidAttributeNames = OperatorCaseRangeCategory.GetValidAttributeName(caseView).ToList();
            Validator = new CaseRangeCategoryValidator();
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorCaseRangeCategory;
            if (Operator == null)
            {
                Operator = new OperatorCaseRangeCategory();
            }
            CategoryRangeItemList = SetCategoryList(Operator.CategoryList);
        }

        /// <summary>
        /// Wraps each stored category in a row with a new Guid and appends that Guid to
        /// RuleIdOrder, so the initial order matches the stored order. A null or empty list gives
        /// no rows. The Guids are created fresh each time and are not saved with the operator.
        /// </summary>
        private List<DraggableCategoryRangeItem> SetCategoryList(List<CategoryRangeItem> categoryList)
        {
            var result = new List<DraggableCategoryRangeItem>();
            if (categoryList != null && categoryList.Any())
            {
                foreach (var item in categoryList)
                {
                    var newItem = new DraggableCategoryRangeItem(item);
                    RuleIdOrder.Add(newItem.Id);
                    result.Add(newItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the whole check in order: commit the rows so the validator sees the current order
        /// and content, reset the messages, collect every FluentValidation failure, then run the
        /// per-rule checks. The parent is told the settings are valid only when no message was
        /// added.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                CommitRulesToOperator();
                ValidationErrorMessages = new List<string>();

                var result = Validator.Validate(Operator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }

                // Its boolean result is not used here; any failure has already been added to
                // ValidationErrorMessages.
                ValidateRules();

                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Rebuilds the operator's category list by looking up each Guid in RuleIdOrder among the
        /// rows. A Guid with no matching row is skipped, and a row whose Guid is missing from the
        /// order is left out. Edits already live in the shared CategoryRangeItem objects, so this
        /// step only sets membership and order before saving to the wrapper.
        /// </summary>
        private void CommitRulesToOperator()
        {
            try
            {
                Operator.CategoryList.Clear();
                foreach (var item in RuleIdOrder)
                {
                    var category = CategoryRangeItemList.Find(i => i.Id == item);
                    if (category != null)
                    {
                        Operator.CategoryList.Add(category.CategoryRangeItem);
                    }
                }

                SaveOperator();                
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Stops at the first offending rule and adds exactly one message. A rule fails when its
        /// name is null or empty, or when it has a CompareMethod2 but no Value2; the checks run in
        /// list order.
        /// </summary>
        private bool ValidateRules()
        {            
            foreach (var categoryRule in Operator.CategoryList)
            {
                if (string.IsNullOrEmpty(categoryRule.Name))
                {
                    ValidationErrorMessages.Add("Each rule must have at least a name, CompareMethod1, and Value1");
                    return false;
                }

                if (categoryRule.CompareMethod2.HasValue)
                {
                    if (!categoryRule.Value2.HasValue)
                    {
                        ValidationErrorMessages.Add("If CompareMethod2 is used, Value2 must not be empty");
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Writes both the operator object and its serialized settings to the wrapper, so the two
        /// stay in step after each save.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Null or empty selections are ignored. Otherwise the attribute is stored and saved before
        /// the title is regenerated, so AutoGenerateTitle runs against the updated operator.
        /// </summary>
        public async Task HandleOnAttributeNameChanged(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Operator.AttributeName = value;
                    SaveOperator();

                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Stores any non-null value as text, including an empty string, so clearing the box does
        /// save an empty new attribute name.
        /// </summary>
        private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    Operator.NewAttributeName = $"{args.Value}";
                    SaveOperator();

                    await AutoGenerateTitle();
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// A null value is stored as an empty string through the interpolation, which later makes
        /// ValidateRules reject the rule.
        /// </summary>
        private void HandleOnRangeNameChanged(CategoryRangeItem category, ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    category.Name = $"{args.Value}";
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// The select's text is parsed back into the enum. When parsing fails, or the value is
        /// null, the previous CompareMethod1 is kept unchanged.
        /// </summary>
        private void HandleOnCompareMethod1Changed(CategoryRangeItem category, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    if (Enum.TryParse($"{args.Value}", out CompareMethodEnum result))
                    {
                        category.CompareMethod1 = result;
                    }
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Non-numeric or missing input sets Value1 to 0 rather than leaving it unset: typing "abc"
        /// stores 0. Parsing follows the current culture's number format.
        /// </summary>
        private void HandleOnValue1Changed(CategoryRangeItem category, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    if (double.TryParse($"{args.Value}", out var result))
                    {
                        category.Value1 = result;
                    }
                    else
                    {
                        category.Value1 = 0;
                    }
                }
                else
                {
                    category.Value1 = 0;
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Choosing the blank first option sends an empty string, which Enum.TryParse rejects. That
        /// clears both CompareMethod2 and Value2, so a removed second comparison never leaves a
        /// stale second value. A parsed method only sets the method; Value2 is left as it was.
        /// </summary>
        private void HandleOnCompareMethod2Changed(CategoryRangeItem category, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    if (Enum.TryParse($"{args.Value}", out CompareMethodEnum result))
                    {
                        category.CompareMethod2 = result;
                        EnableValue2 = true;
                    }
                    else
                    {
                        category.CompareMethod2 = null;
                        category.Value2 = null;
                        EnableValue2 = false;
                    }
                }
                else
                {
                    category.CompareMethod2 = null;
                    category.Value2 = null;
                    EnableValue2 = false;
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Unlike Value1, bad or missing input clears Value2 to null. If CompareMethod2 is still
        /// set, ValidateRules then reports the missing value.
        /// </summary>
        private void HandleOnValue2Changed(CategoryRangeItem category, ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    if (double.TryParse($"{args.Value}", out var result))
                    {
                        category.Value2 = result;
                    }
                    else
                    {
                        category.Value2 = null;
                    }
                }
                else
                {
                    category.Value2 = null;
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }            
        }

        /// <summary>
        /// Each new rule starts with CompareMethod1 set to LessThan. It is appended to both the
        /// rows and RuleIdOrder, so it renders last and is included by the next commit. Nothing is
        /// added while the row list is null.
        /// </summary>
        private void HandleOnAddCategoryItemClicked()
        {
            if(CategoryRangeItemList != null)
            {
                var rangeItem = new DraggableCategoryRangeItem(new CategoryRangeItem()
                {
                    CompareMethod1 = CompareMethodEnum.LessThan
                });
                CategoryRangeItemList.Add(rangeItem);
                RuleIdOrder.Add(rangeItem.Id);
            }
        }

        /// <summary>
        /// Removing the Guid from RuleIdOrder and removing the row each keep the rule out of the
        /// next commit. The operator's own list is left unchanged until then.
        /// </summary>
        private void HandleOnRemoveCategoryItemClicked(DraggableCategoryRangeItem item)
        {
            if (Operator.CategoryList != null)
            {
                RuleIdOrder.Remove(item.Id);
                CategoryRangeItemList.Remove(item);
            }
        }

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Elements created inside loops
        /// reuse the same numbers on every pass, which is how the renderer expects repeated content
        /// to be described. The category section, including the Add button, appears only when the
        /// operator's CategoryList is non-null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Operator == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "<label for=\"newAttributeName\">New Attribute Name</label>\r\n        ");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "class", InputCssClass);
            builder.AddAttribute(5, "id", "newAttributeName");
            builder.AddAttribute(6, "value", Operator.NewAttributeName);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();

            if (ValidAttributeNames != null)
            {
                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<span>Attribute Name</span>\r\n            ");
                builder.OpenComponent<SuperSelect<string>>(10);
                builder.AddComponentParameter(11, "Value", Operator.AttributeName);
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
                // The options have no value attribute, so each option's text, the attribute name
                // itself, is its value.
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (var attributeName in ValidAttributeNames)
                    {
                        optionsBuilder.OpenElement(14, "option");
                        optionsBuilder.AddContent(15, attributeName);
                        optionsBuilder.CloseElement();
                    }
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (Operator.CategoryList != null)
            {
                builder.OpenElement(16, "div");
                builder.AddMarkupContent(17, "<span>Category List</span>\r\n            ");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-h-60 tw-overflow-hidden tw-border tw-py-2 tw-pl-2 tw-rounded tw-border-primary");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-overflow-y-auto");
                // The id lets the reorder service find this container after the first render, and
                // data-list-id tags the list for reorder events.
                builder.AddAttribute(22, "id", ContainerId);
                builder.AddAttribute(23, "data-list-id", ContainerId);

                // Rows are drawn in CategoryRangeItemList order, not RuleIdOrder. Each iteration
                // gets its own category variable, so each row's handlers change only that row's
                // item.
                foreach (var category in CategoryRangeItemList)
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "tw-flex tw-p-1 tw-w-full tw-items-center");
                    builder.AddAttribute(26, "id", $"category-range-{category.Id}");
                    // Carries the row's Guid, the same form HandleReorderActivities parses back
                    // into RuleIdOrder.
                    builder.AddAttribute(27, "data-id", $"{category.Id}");
                    builder.AddMarkupContent(28, DragHandleMarkup);

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tw-flex-1 tw-grid tw-grid-cols-5 tw-gap-4");

                    builder.OpenElement(31, "input");
                    builder.AddAttribute(32, "class", "form-control ");
                    builder.AddAttribute(33, "value", category.CategoryRangeItem.Name);
                    builder.AddAttribute(34, "placeholder", "Category Range Name");
                    builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleOnRangeNameChanged(category.CategoryRangeItem, args)));
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\r\n                                ");

                    builder.OpenElement(37, "select");
                    builder.AddAttribute(38, "class", InputCssClass);
                    builder.AddAttribute(39, "value", category.CategoryRangeItem.CompareMethod1);
                    builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleOnCompareMethod1Changed(category.CategoryRangeItem, args)));
                    // Option values and text both come from the enum member, which
                    // HandleOnCompareMethod1Changed parses back into CompareMethodEnum.
                    foreach (var compareMethod in ValidCompareMethods)
                    {
                        builder.OpenElement(41, "option");
                        builder.AddAttribute(42, "value", compareMethod);
                        builder.AddContent(43, compareMethod);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(44, "\r\n                                ");

                    builder.OpenElement(45, "input");
                    builder.AddAttribute(46, "type", "number");
                    builder.AddAttribute(47, "class", InputCssClass);
                    builder.AddAttribute(48, "value", category.CategoryRangeItem.Value1);
                    builder.AddAttribute(49, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleOnValue1Changed(category.CategoryRangeItem, args)));
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\r\n                                ");

                    builder.OpenElement(51, "select");
                    builder.AddAttribute(52, "class", InputCssClass);
                    builder.AddAttribute(53, "value", category.CategoryRangeItem.CompareMethod2);
                    builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleOnCompareMethod2Changed(category.CategoryRangeItem, args)));
                    // An option with no value lets the user remove the second comparison;
                    // HandleOnCompareMethod2Changed treats its empty value as "none".
                    builder.OpenElement(55, "option");
                    builder.CloseElement();
                    foreach (var compareMethod in ValidCompareMethods)
                    {
                        builder.OpenElement(56, "option");
                        builder.AddAttribute(57, "value", compareMethod);
                        builder.AddContent(58, compareMethod);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\r\n                                ");

                    builder.OpenElement(60, "input");
                    builder.AddAttribute(61, "type", "number");
                    builder.AddAttribute(62, "class", "form-control disabled:tw-opacity-50");
                    builder.AddAttribute(63, "value", category.CategoryRangeItem.Value2);
                    builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleOnValue2Changed(category.CategoryRangeItem, args)));
                    // Computed per row from the item itself, so a row's second value stays
                    // disabled until that row has a CompareMethod2.
                    builder.AddAttribute(65, "disabled", !category.CategoryRangeItem.CompareMethod2.HasValue);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\r\n                            ");

                    builder.OpenElement(67, "i");
                    builder.AddAttribute(68, "class", "fas fa-times tw-text-danger hover:tw-text-red-700 tw-cursor-pointer tw-px-2");
                    builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnRemoveCategoryItemClicked(category)));
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(70, "\r\n            ");

                builder.OpenComponent<SuperButton>(71);
                builder.AddComponentParameter(72, "CssClass", "tw-bg-green-500 tw-w-40 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center tw-mt-2");
                builder.AddComponentParameter(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnAddCategoryItemClicked));
                builder.AddAttribute(74, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(75, "<i class=\"fas fa-plus tw-pr-2\"></i>\r\n                ");
                    buttonBuilder.AddMarkupContent(76, "<span>Add Category</span>");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Pairs a category with a Guid created in the constructor. That Guid identifies the row in
        /// the page, in reorder events and in RuleIdOrder, because the category itself carries no
        /// id.
        /// </summary>
        private class DraggableCategoryRangeItem
        {
            public Guid Id;
            public CategoryRangeItem CategoryRangeItem;

            public DraggableCategoryRangeItem(CategoryRangeItem item)
            {
                Id = Guid.NewGuid();
                CategoryRangeItem = item;
            }
        }
    }
}
