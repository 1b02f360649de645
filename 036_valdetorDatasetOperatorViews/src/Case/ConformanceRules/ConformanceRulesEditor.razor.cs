/*
 * Renders and edits an OperatorConformanceRules operator's rules as sentences, one per rule, each
 * built from selectors for the rule type, one or two activity names and a severity. On
 * initialization, the option lists are built from the case view's activity names and from fixed
 * enum values. The operator is then taken from the wrapper, or created empty, and each of its
 * rules is wrapped as a DraggableInputItem row. Every edit, add, remove or drag reorder goes
 * through SaveOperator, which rebuilds the operator's rule list from the rows and writes the
 * operator and its serialized settings back to the wrapper. Reorders arrive as SortableJSEvent
 * messages on the session bus, matched to this editor by ContainerId; the sortable behavior is
 * attached after the first render, and the bus subscription is released in Dispose.
 */
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.Blazor.NaturalLanguageComponents.Selector;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.Case.ConformanceRules
{
    public class ConformanceRulesEditor : ValdetorDatasetOperatorEditorBase, IDisposable
    {
        private OperatorConformanceRules Operator { get; set; }

        /// <summary>
        /// A fresh Guid string per editor instance; it is both the DOM id of the sortable list and
        /// the id that incoming reorder events must carry, so each editor handles only reorders of
        /// its own list.
        /// </summary>
        private string ContainerId { get; set; } = $"{Guid.NewGuid()}";

        private bool IsDraggable { get; set; } = true;

        private int NumberOfColumns { get; set; } = 5;

        private ConformanceRulesValidator Validator { get; set; }

        /// <summary>
        /// Starts with a placeholder whose Value is the empty string, followed by one entry per
        /// activity name in the case log; both activity selectors of every row share this list. It
        /// stays unset when the case view is null.
        /// </summary>
        private IEnumerable<SelectorValue> ValidActivityNames { get; set; }

        private IEnumerable<SelectorValue> ValidActivity2Names { get; set; }

        private IEnumerable<SelectorValue> ValidSeverities { get; set; }

        private IEnumerable<SelectorValue> ValidConformanceRules { get; set; }

        /// <summary>
        /// A single group name for the whole operator: SaveOperator stamps it onto every rule, so
        /// rules never keep differing groups after a save.
        /// </summary>
        private string RuleGroupName { get; set; }

        [Inject] public required ISessionBus SessionBus { get; set; }

        [Inject] public required DragReorderService ReorderService { get; set; }

        /// <summary>
        /// Ids returned by SessionBus.Subscribe, kept so Dispose can unsubscribe each one.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// One row per rule; the list order is the order in which SaveOperator writes rules into
        /// the operator, so reordering rows reorders the saved rules.
        /// </summary>
        private List<DraggableInputItem> DraggableInputList { get; set; }

        public bool ListIsLoading { get; private set; }

        protected override void OnInitialized()
        {
            // Created before SetDefaultValuesOnInitialized runs, because
            // InitializeConformanceRules appends to this list.
            DraggableInputList = new List<DraggableInputItem>();

            // The bus is shared across the session, so HandleReorderActivities receives every
            // SortableJSEvent and filters them by list id itself.
            SubscriptionIds = new List<Guid>
            {
                SessionBus.Subscribe<SortableJSEvent>(async x => await HandleReorderActivities(x))
            };

            // Any failure while reading the case view or operator is handed to RaiseException
            // rather than thrown out of the lifecycle method.
            try
            {
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            // The selector lists are built first. The rows built by InitializeConformanceRules are
            // rendered against them, and their lookups (GetConformanceRuleValue and the others)
            // search these lists.
            SetValidActivityNames(caseView);
            SetValidConformanceRules();
            SetValidSeverities();

            Validator = new ConformanceRulesValidator();

            // The wrapper's operator is used only when it really is an OperatorConformanceRules; a
            // null or other operator type yields an empty operator with no rules, so the
            // empty-state view is shown.
            Operator = DatasetOperatorEditorWrapper.Operator as OperatorConformanceRules;

            if (Operator == null)
            {
                Operator = new OperatorConformanceRules();
            }

            InitializeConformanceRules();
        }

        /// <summary>
        /// Runs the FluentValidation validator over the whole operator and tells the parent whether
        /// it passed: NotifyParent gets true exactly when no error message was collected.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
                // Reset on every call so messages from an earlier validation do not accumulate.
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
                RaiseException(ex);
            }
        }

        private void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                var activityNames = caseView.Log.ActivityNames;

                var selectorValueList = new List<SelectorValue>
                {
                    new SelectorValue
                    {
                        DisplayValue = "(Select Activity Name)",
                        Value = ""
                    }
                };

                // Each activity name becomes both display text and value, so a stored name matches
                // its entry by plain string equality in GetActivity1Name and GetActivity2Name.
                selectorValueList.AddRange(activityNames.Select(activity => new SelectorValue
                {
                    DisplayValue = activity,
                    Value = activity
                }));

                ValidActivityNames = selectorValueList.ToList();
            }
        }

        private void SetValidSeverities()
        {
            // Severity options store the SeverityEnum members themselves as values, so
            // GetSeverityValue can compare them directly against rule.Severity; the placeholder's
            // empty-string value never equals an enum.
            ValidSeverities = new List<SelectorValue>
            {
                new SelectorValue
                {
                    DisplayValue = "(Select Severity)",
                    Value = ""
                },
                new SelectorValue
                {
                    DisplayValue = "High",
                    Value = SeverityEnum.High
                },
                new SelectorValue
                {
                    DisplayValue = "Medium",
                    Value = SeverityEnum.Medium
                },
                new SelectorValue
                {
                    DisplayValue = "Low",
                    Value = SeverityEnum.Low
                }
            };
        }

        private void SetValidConformanceRules()
        {
            // Rule options store ConformancRuleEnum members as values, with display text taken
            // from GetConformanceRuleDisplayValue so the dropdown and the sentence text in each
            // row agree.
            ValidConformanceRules = new List<SelectorValue>
            {
                new SelectorValue
                {
                    DisplayValue = "(Select Conformance Rule)",
                    Value = ""
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.EventuallyFollows),
                    Value = ConformancRuleEnum.EventuallyFollows
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.DirectlyFollows),
                    Value = ConformancRuleEnum.DirectlyFollows
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.Exist),
                    Value = ConformancRuleEnum.Exist
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.DoesNotExist),
                    Value = ConformancRuleEnum.DoesNotExist
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.MoreThanOnce),
                    Value = ConformancRuleEnum.MoreThanOnce
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.FirstExistSecondNot),
                    Value = ConformancRuleEnum.FirstExistSecondNot
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.ShouldStartWith),
                    Value = ConformancRuleEnum.ShouldStartWith
                },
                new SelectorValue
                {
                    DisplayValue = GetConformanceRuleDisplayValue(ConformancRuleEnum.ShouldEndWith),
                    Value = ConformancRuleEnum.ShouldEndWith
                }
            };
        }

        /// <summary>
        /// Maps each rule type to its label; any value not listed falls back to the "Eventually
        /// Follows" label. The render tree also lower-cases the result to form the middle of each
        /// rule sentence.
        /// </summary>
        private string GetConformanceRuleDisplayValue(ConformancRuleEnum rule)
        {
            switch (rule)
            {
                case ConformancRuleEnum.EventuallyFollows:
                    return "Eventually Follows";
                case ConformancRuleEnum.DirectlyFollows:
                    return "Directly Follows";
                case ConformancRuleEnum.Exist:
                    return "Exist";
                case ConformancRuleEnum.DoesNotExist:
                    return "Does Not Exist";
                case ConformancRuleEnum.MoreThanOnce:
                    return "More Than Once";
                case ConformancRuleEnum.FirstExistSecondNot:
                    return "First Exist, Second Does Not Exist";
                case ConformancRuleEnum.ShouldStartWith:
                    return "Should Start With";
                case ConformancRuleEnum.ShouldEndWith:
                    return "Should End With";
                default:
                    return "Eventually Follows";
            }
        }

        private SelectorValue GetConformanceRuleValue(ConformanceRule rule)
        {
            // Returns the first option whose value equals the rule's type, or null when none
            // matches; the selector receives that as its current value.
            return ValidConformanceRules.FirstOrDefault(c => c.Value.Equals(rule.Rule));
        }

        private SelectorValue GetActivity1Name(ConformanceRule rule)
        {
            // Matches the stored activity name against the option values; a stored empty string
            // selects the placeholder, and a name absent from the current log gives null.
            return ValidActivityNames.FirstOrDefault(c => c.Value.Equals(rule.Activity1Name));
        }

        private SelectorValue GetActivity2Name(ConformanceRule rule)
        {
            return ValidActivityNames.FirstOrDefault(c => c.Value.Equals(rule.Activity2Name));
        }

        private SelectorValue GetSeverityValue(ConformanceRule rule)
        {
            return ValidSeverities.FirstOrDefault(c => c.Value.Equals(rule.Severity));
        }

        /// <summary>
        /// Decides whether a row shows a second activity selector. Exist, DoesNotExist,
        /// MoreThanOnce, ShouldStartWith and ShouldEndWith take one activity; EventuallyFollows,
        /// DirectlyFollows, FirstExistSecondNot and any other value take two.
        /// </summary>
        private static bool IsTwoActivityRule(ConformancRuleEnum rule)
        {
            switch (rule)
            {
                case ConformancRuleEnum.Exist:
                case ConformancRuleEnum.DoesNotExist:
                case ConformancRuleEnum.MoreThanOnce:
                case ConformancRuleEnum.ShouldStartWith:
                case ConformancRuleEnum.ShouldEndWith:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Rebuilds the operator from the rows instead of patching it, so additions, removals,
        /// reorders and group-name changes all end up in the same state through one path.
        /// </summary>
        private void SaveOperator()
        {
            // Clearing first means a removed row's rule disappears from the operator, and the
            // re-add below follows the current row order.
            Operator.ConformanceRules.Clear();

            if (DraggableInputList.Any())
            {
                foreach (var rules in DraggableInputList)
                {
                    rules.ConformanceRule.RuleGroup = RuleGroupName;
                    Operator.ConformanceRules.Add(rules.ConformanceRule);
                }
            }

            // Both the operator object and its string form are written, keeping the wrapper's
            // Settings in step with the live operator after each change.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
        }

        /// <summary>
        /// Parses the selected option's value text back into ConformancRuleEnum. For example,
        /// picking "Directly Follows" gives the text "DirectlyFollows", which parses, is stored and
        /// saved. Picking the placeholder gives an empty string, which only resets rule.Rule to the
        /// enum's default value without saving.
        /// </summary>
        private async Task HandleOnRuleOptionChanged(ConformanceRule rule, SelectorValue args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    string valueText = args.Value.ToString();

                    if (!string.IsNullOrEmpty(valueText))
                    {
                        if (Enum.TryParse(valueText, out ConformancRuleEnum ruleEnum))
                        {
                            rule.Rule = ruleEnum;

                            // Switching to a single-activity rule clears the second activity, so a
                            // previously chosen Activity2Name is not saved with a rule that no
                            // longer shows it.
                            if (!IsTwoActivityRule(ruleEnum))
                            {
                                rule.Activity2Name = null;
                            }

                            SaveOperator();
                        }
                        else
                        {
                            rule.Rule = default;
                        }
                    }
                    else
                    {
                        rule.Rule = default;
                    }
                }
                // Forces a re-render after any change, so the second activity selector appears or
                // disappears at once for the new rule type.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores the option value as text without checking it. Choosing the placeholder therefore
        /// saves an empty Activity1Name, which GetActivity1Name maps back to the placeholder entry.
        /// </summary>
        private void HandleOnActivity1Changed(ConformanceRule rule, SelectorValue args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    string valueText = args.Value.ToString();

                    rule.Activity1Name = valueText;

                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Same as the first-activity handler but for Activity2Name; this selector is rendered only
        /// for two-activity rules.
        /// </summary>
        private void HandleOnActivity2Changed(ConformanceRule rule, SelectorValue args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    string valueText = args.Value.ToString();

                    rule.Activity2Name = valueText;

                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Stores and saves a severity only when the option text parses as a SeverityEnum name such
        /// as "High". The placeholder's empty value falls into the reset branches below.
        /// </summary>
        private void HandleOnSeverityChanged(ConformanceRule rule, SelectorValue args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    string valueText = args.Value.ToString();

                    if (!string.IsNullOrEmpty(valueText))
                    {
                        if (Enum.TryParse(valueText, out SeverityEnum severityEnum))
                        {
                            rule.Severity = severityEnum;

                            SaveOperator();
                        }
                        else
                        {
                            // In this branch and the one below, severity is reset to no value without
                            // calling SaveOperator, so the saved settings are left as they were.
                            rule.Severity = default;
                        }
                    }
                    else
                    {
                        rule.Severity = default;
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Reads the text input's value on change and stores it as the shared group name; the save
        /// then stamps that name onto every rule.
        /// </summary>
        private void HandleOnRuleGroupChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    RuleGroupName = $"{args.Value}";

                    SaveOperator();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Attaches drag-and-drop only after the first render, because only then does an element
        /// with id ContainerId exist. Both render branches emit that id, so the call has a target
        /// whether or not any rules exist.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await ReorderService.Create(ContainerId);
            }
        }

        /// <summary>
        /// Wraps each stored rule as a row in stored order. The group name comes from the first
        /// rule reached while RuleGroupName is still empty: if the first rule's group is empty, the
        /// second rule's is tried, and so on.
        /// </summary>
        private void InitializeConformanceRules()
        {
            foreach (var rules in Operator.ConformanceRules)
            {
                DraggableInputList.Add(new DraggableInputItem(rules));

                if (string.IsNullOrEmpty(RuleGroupName))
                {
                    RuleGroupName = rules.RuleGroup;
                }
            }
        }

        /// <summary>
        /// Appends a blank rule and saves at once, so the operator's rule count always matches the
        /// visible rows. This also takes the view out of its empty state.
        /// </summary>
        private void AddNewRow()
        {
            var newRule = new ConformanceRule();
            DraggableInputList.Add(new DraggableInputItem(newRule));

            SaveOperator();
        }

        /// <summary>
        /// Removes the row by reference and saves, which drops its rule from the operator through
        /// the clear-and-re-add in SaveOperator.
        /// </summary>
        private void RemoveColumn(DraggableInputItem inputItem)
        {
            DraggableInputList.Remove(inputItem);

            SaveOperator();
        }

        /// <summary>
        /// Rebuilds the row list in the order given by the event's id strings, keeping only ids
        /// that parse as Guids and match an existing row. For rows A, B, C, an event listing C, A,
        /// B yields C, A, B; an event listing only B and A yields B, A, so C is left out of the
        /// rows and of the saved operator.
        /// </summary>
        private async Task HandleReorderActivities(SortableJSEvent args)
        {
            try
            {
                // Events from other sortable lists on the same session bus are ignored.
                if (ContainerId == args.ListId)
                {
                    var listData = args.ListData;

                    var reorder = new List<DraggableInputItem>();

                    foreach (var id in listData)
                    {
                        if (Guid.TryParse(id, out Guid guidId))
                        {
                            var currentValue = DraggableInputList.FirstOrDefault(c => c.Id == guidId);

                            if (currentValue != null)
                            {
                                reorder.Add(currentValue);
                            }
                        }
                    }

                    // The component renders once with ListIsLoading set before the new order is
                    // swapped in and saved, then again after it is cleared.
                    ListIsLoading = true;

                    await InvokeAsync(StateHasChanged);

                    DraggableInputList = reorder;

                    SaveOperator();

                    ListIsLoading = false;

                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public void Dispose()
        {
            // The null-conditional covers disposal before OnInitialized has created the list.
            SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
        }

        /// <summary>
        /// Builds the markup by hand with RenderTreeBuilder. Each sequence number is fixed to its
        /// place in this method, and the loop body reuses the same numbers for every row so
        /// Blazor's diff can match rows across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-h-96");

            // With at least one row, the group-name input, the rule rows and the "Add New Rule"
            // link are shown; otherwise the empty-state panel below is shown.
            if (DraggableInputList != null && DraggableInputList.Any())
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex-1");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-flex tw-flex-col");
                // id and data-list-id both carry ContainerId; the first lets ReorderService find
                // the element, and the second presumably becomes the ListId that
                // HandleReorderActivities checks.
                builder.AddAttribute(6, "id", ContainerId);
                builder.AddAttribute(7, "data-list-id", ContainerId);

                builder.OpenElement(8, "div");
                builder.AddMarkupContent(9, "<label for=\"ruleGroupName\">Rule Group Name</label>\r\n                    ");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "type", "text");
                builder.AddAttribute(12, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                builder.AddAttribute(13, "value", RuleGroupName);
                builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnRuleGroupChanged));
                builder.AddAttribute(15, "id", "ruleGroupName");
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(16, "\r\n                ");

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-flex tw-flex-col tw-flex-1 tw-h-full tw-w-full");

                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-h-full tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
                builder.AddMarkupContent(21, "<h1 class=\"tw--mt-5 tw-w-20 tw-text-center tw-bg-background tw-font-semibold\">Rules</h1>\r\n                        ");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-overflow-y-auto tw-h-56");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-overflow-y-auto");

                // Each row reads as one sentence, for example "A conformance rule: [Directly
                // Follows] where Activity: [A] directly follows Activity: [B]. Set severity level
                // to [High]".
                foreach (var item in DraggableInputList)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "tw-mt-3 tw-flex tw-items-center tw-space-x-4");

                    builder.OpenElement(28, "i");
                    builder.AddAttribute(29, "class", "fas fa-times tw-text-danger hover:tw-text-red-700 tw-cursor-pointer tw-pr-1");
                    // The lambda captures this iteration's item, so each remove icon removes its
                    // own row.
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumn(item)));
                    builder.CloseElement();

                    builder.AddMarkupContent(31, "\r\n                                        ");

                    builder.OpenElement(32, "div");
                    builder.AddMarkupContent(33, "<span>A conformance rule: </span>\r\n                                            ");

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "tw-px-1 tw-inline-block");
                    builder.OpenComponent<NaturalLanguageSelector>(36);
                    builder.AddComponentParameter(37, "Value", GetConformanceRuleValue(item.ConformanceRule));
                    builder.AddComponentParameter(38, "Values", ValidConformanceRules);
                    builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<SelectorValue>(this, x => HandleOnRuleOptionChanged(item.ConformanceRule, x)));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.AddMarkupContent(40, "\r\n                                            ");
                    builder.AddMarkupContent(41, "<span>where Activity:</span>\r\n                                            ");

                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "tw-px-1 tw-inline-block");
                    builder.OpenComponent<NaturalLanguageSelector>(44);
                    builder.AddComponentParameter(45, "Value", GetActivity1Name(item.ConformanceRule));
                    builder.AddComponentParameter(46, "Values", ValidActivityNames);
                    builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<SelectorValue>(this, x => HandleOnActivity1Changed(item.ConformanceRule, x)));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.AddMarkupContent(48, "\r\n                                            ");

                    builder.OpenElement(49, "span");
                    // The lower-cased rule label forms the sentence's verb phrase between the two
                    // activities, for example "should start with" for ShouldStartWith.
                    builder.AddContent(50, GetConformanceRuleDisplayValue(item.ConformanceRule.Rule).ToLower());
                    builder.CloseElement();

                    // Evaluated on every render, so changing the rule type adds or removes the
                    // second selector on the next render.
                    if (IsTwoActivityRule(item.ConformanceRule.Rule))
                    {
                        builder.AddMarkupContent(51, "<span class=\"tw-pl-1\">Activity:</span>\r\n                                                ");

                        builder.OpenElement(52, "div");
                        builder.AddAttribute(53, "class", "tw-px-1 tw-inline-block");
                        builder.OpenComponent<NaturalLanguageSelector>(54);
                        builder.AddComponentParameter(55, "Value", GetActivity2Name(item.ConformanceRule));
                        builder.AddComponentParameter(56, "Values", ValidActivityNames);
                        builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<SelectorValue>(this, x => HandleOnActivity2Changed(item.ConformanceRule, x)));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.AddMarkupContent(58, "<span>. Set severity level to</span>\r\n                                            ");

                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "tw-px-1 tw-inline-block");
                    builder.OpenComponent<NaturalLanguageSelector>(61);
                    builder.AddComponentParameter(62, "Value", GetSeverityValue(item.ConformanceRule));
                    builder.AddComponentParameter(63, "Values", ValidSeverities);
                    builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<SelectorValue>(this, x => HandleOnSeverityChanged(item.ConformanceRule, x)));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(65, "\r\n                ");

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "tw-flex tw-items-center tw-pt-1");
                builder.AddMarkupContent(68, "<i class=\"fas fa-plus-circle\"></i>\r\n                    ");
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "tw-underline tw-text-xs tw-cursor-pointer tw-px-3");
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRow));
                builder.AddContent(72, "Add New Rule");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Empty-state panel; it also carries ContainerId so the first-render
                // ReorderService.Create call finds an element even before any rule exists.
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "tw-text-center tw-font-Poppins tw-flex tw-flex-col tw-h-full tw-w-full tw-items-center tw-justify-center tw-border tw-rounded-lg tw-p-2");
                builder.AddMarkupContent(75, "<h3 class=\"tw-mt-2 tw-text-sm tw-font-medium tw-text-gray-900\">No selection</h3>\r\n            ");
                builder.AddMarkupContent(76, "<p class=\"tw-mt-1 tw-text-sm tw-text-gray-500\">Get started by adding a column.</p>\r\n            ");

                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "tw-mt-6 tw-text-left");
                builder.AddAttribute(79, "id", ContainerId);
                builder.AddAttribute(80, "data-list-id", ContainerId);
                builder.OpenComponent<SuperButton>(81);
                builder.AddComponentParameter(82, "ButtonType", ButtonType.Primary);
                // Same handler as the "Add New Rule" link, so the first click both creates a row
                // and switches the view to the list layout.
                builder.AddComponentParameter(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewRow));
                builder.AddAttribute(84, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddMarkupContent(85, "<span>Add Rule</span>")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
