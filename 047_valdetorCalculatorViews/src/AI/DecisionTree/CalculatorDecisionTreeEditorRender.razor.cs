/*
 * Builds the editor's markup in code: a tab strip, then either the Basic form or the Advanced
 * threshold sentences, chosen by CurrentSettingType. Basic shows the filter builder or a
 * number-of-filters input, an outcome name field, a policy-gated button, and the input-field
 * dropdown with Clear, Select All and an Auto toggle. Advanced shows six numeric inputs set inside
 * sentences. Each control reads from the calculator or the editor's display fields and writes back
 * through the handlers in the other part of the class. Controls that need resetting are rendered
 * in two branches under different sequence numbers, picked by the refresh flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Results;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Blazor.NaturalLanguageComponents.Input;
using valdetor.Super.Components.Button;

namespace valdetor.CalculatorViews.AI.DecisionTree
{
    public partial class CalculatorDecisionTreeEditor : ValdetorCalculatorEditorBase
    {
        #region Public Properties
        /// <summary>
        /// List of input Columns which are valid 
        /// </summary>
        public List<SuperColumn> ValidInputColumns { get; private set; }
        /// <summary>
        /// Names selected in the dropdown, kept apart from Calculator.InputColumnNames so only
        /// names that still resolve are shown; updated by the dropdown's two-way binding and by the
        /// column handlers.
        /// </summary>
        public string[] InputColumnNames { get; private set; }

        /// <summary>
        /// While true the Auto toggle renders without its OnToggled callback under another sequence
        /// number, so the bound toggle is recreated from the current AutoInput.
        /// </summary>
        public bool RefreshAutoInput { get; private set; }

        /// <summary>
        /// True shows the filter builder on the Basic tab; false shows the number-of-filters input
        /// and the "Filters used" list.
        /// </summary>
        public bool ShowSuperFilters { get; private set; }
        /// <summary>
        /// List passed to the filter builder; replaced by HandleOnFilterListChanged on each change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }
        #endregion
        #region Render Methods
        /// <summary>
        /// Blazor's diff matches frames by sequence number, so each frame keeps a fixed number.
        /// That is why the refresh branches give the same component type a different number, making
        /// the diff replace the instance instead of updating it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Shared classes for both tabs; the trailing space separates them from the classes
            // GetSettingCss appends.
            const string settingItemCss = "tw-py-3 tw-px-4 tw-rounded-lg  tw-text-xs tw-items-center tw-justify-center tw-cursor-pointer tw-border-2 tw-border-primary ";

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");

            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", settingItemCss + GetSettingCss(SettingType.Basic));
            // Clicking a tab only sets CurrentSettingType; the re-render after the event switches
            // the section below.
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnSettingItemClicked(SettingType.Basic)));
            // The enum value renders as its name, so the tab labels read "Basic" and "Advanced".
            __builder.AddContent(5, SettingType.Basic);
            __builder.CloseElement();

            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", settingItemCss + GetSettingCss(SettingType.Advanced));
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnSettingItemClicked(SettingType.Advanced)));
            __builder.AddContent(9, SettingType.Advanced);
            __builder.CloseElement();

            __builder.CloseElement();

            // Only one tab's controls exist in the tree at a time, so inputs on the hidden tab are
            // not rendered.
            switch (CurrentSettingType)
            {
                case SettingType.Basic:
                    if (ShowSuperFilters)
                    {
                        // The filter builder gets the editor's list and the case view; each change
                        // goes to HandleOnFilterListChanged, which also updates the calculator.
                        __builder.OpenComponent<SuperFilter>(10);
                        __builder.AddComponentParameter(11, "Filters", FilterList);
                        __builder.AddComponentParameter(12, "CaseView", EditorWrapper.CaseView);
                        __builder.AddComponentParameter(13, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenElement(14, "div");
                        __builder.AddAttribute(15, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
                        __builder.AddMarkupContent(16, "<h1 class=\"tw--mt-5 tw-w-20 tw-text-center tw-bg-background tw-font-semibold\">Outcome</h1>");
                        __builder.OpenElement(17, "div");
                        __builder.AddAttribute(18, "class", "tw-flex");
                        __builder.OpenElement(19, "div");
                        __builder.AddAttribute(20, "class", "tw-w-2/3");
                        __builder.OpenElement(21, "div");
                        __builder.AddAttribute(22, "class", "tw-my-4");
                        __builder.AddMarkupContent(23, "<label for=\"numberOfFilters\">Number of Filters</label>");
                        __builder.OpenElement(24, "input");
                        __builder.AddAttribute(25, "type", "number");
                        __builder.AddAttribute(26, "id", "numberOfFilters");
                        __builder.AddAttribute(27, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                        // The min attribute only guides the browser;
                        // HandleOnNumberOfFiltersChanged still accepts 0 or any parsed integer.
                        __builder.AddAttribute(28, "min", "1");
                        __builder.AddAttribute(29, "value", Calculator.NumberOfFilters);
                        __builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNumberOfFiltersChanged));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // SelectedFilters stays null until SetSelectedFilter runs, and until then
                        // the "Filters used" column is left out.
                        if (SelectedFilters != null)
                        {
                            __builder.OpenElement(31, "div");
                            __builder.AddAttribute(32, "class", "tw-flex tw-flex-col tw-space-y-2 tw-px-4 tw-w-1/3");
                            __builder.AddMarkupContent(33, "<span>Filters used</span>");
                            __builder.OpenElement(34, "ul");
                            __builder.AddAttribute(35, "class", "tw-list-none tw-h-36 tw-w-full tw-overflow-y-auto tw-border-l-4 tw-px-2");
                            // One list item per title, nearest ancestor filter first.
                            foreach (var filter in SelectedFilters)
                            {
                                __builder.OpenElement(36, "li");
                                __builder.AddAttribute(37, "class", "tw-mb-2");
                                __builder.AddContent(38, filter);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                    __builder.OpenComponent<ValdetorSimpleInputText>(39);
                    __builder.AddComponentParameter(40, "LabelText", "Outcome Name");
                    __builder.AddComponentParameter(41, "Value", Calculator.OutcomeName);
                    // The outcome name is written straight into the calculator and is only checked
                    // when ValidateInputSettings runs.
                    __builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Calculator.OutcomeName = value; }));
                    __builder.CloseComponent();

                    // The content is rendered only for users meeting this policy; with no
                    // NotAuthorized content, other users see nothing here.
                    __builder.OpenComponent<AuthorizeView>(43);
                    __builder.AddComponentParameter(44, "Policy", "ValdetorEmployeeAdminPolicy");
                    __builder.AddComponentParameter(45, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
                    {
                        authorizedBuilder.OpenElement(46, "div");
                        authorizedBuilder.AddAttribute(47, "class", "tw-w-1/3 tw-py-3 tw-px-4 tw-rounded-lg tw-text-xs tw-items-center tw-justify-center tw-cursor-pointer tw-border-2 tw-border-primary");
                        // Clicking replaces the input columns through HandleOnCausalityChanged and
                        // switches Auto off.
                        authorizedBuilder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCausalityChanged));
                        authorizedBuilder.AddMarkupContent(49, "\r\n                Chow-Liu Algorithm (admin)\r\n            ");
                        authorizedBuilder.CloseElement();
                    }));
                    __builder.CloseComponent();

                    // The whole input-field section, Auto toggle included, is skipped while there
                    // are no valid columns.
                    if (ValidInputColumns != null && ValidInputColumns.Any() && Calculator != null)
                    {
                        __builder.OpenElement(50, "div");
                        // Normal branch: the dropdown is bound both ways to InputColumnNames and
                        // reports picks to HandleInputColumnsChanged.
                        if (!RefreshInputColumn)
                        {
                            __builder.OpenComponent<ValdetorDropdownAttributesMulti>(51);
                            __builder.AddComponentParameter(52, "LabelText", "Input Fields");
                            __builder.AddComponentParameter(53, "Items", ValidInputColumns);
                            __builder.AddComponentParameter(54, "OnSelectedItemsChanged", EventCallback.Factory.Create<SuperColumn[]>(this, HandleInputColumnsChanged));
                            __builder.AddComponentParameter(55, "SelectedItemNames", InputColumnNames);
                            // Keeps InputColumnNames in step with the dropdown; the calculator
                            // itself is updated by OnSelectedItemsChanged above.
                            __builder.AddComponentParameter(56, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, value => { InputColumnNames = value; }));
                            __builder.CloseComponent();
                        }
                        else
                        {
                            // Refresh branch: same component type, another sequence number and no
                            // selection, so it replaces the bound instance for one render; when
                            // the flag clears, a new bound instance starts from the updated
                            // InputColumnNames.
                            __builder.OpenComponent<ValdetorDropdownAttributesMulti>(57);
                            __builder.AddComponentParameter(58, "LabelText", "Input Fields");
                            __builder.AddComponentParameter(59, "Items", ValidInputColumns);
                            __builder.CloseComponent();
                        }
                        __builder.OpenElement(60, "div");
                        __builder.AddAttribute(61, "class", "tw-flex tw-items-center tw-justify-end tw-pb-2");
                        __builder.OpenElement(62, "div");
                        __builder.AddAttribute(63, "class", "tw-flex tw-items-center tw-space-x-2");
                        // Clear and Select All appear only when Auto is off, since Auto fills the
                        // columns itself.
                        if (!Calculator.AutoInput)
                        {
                            __builder.OpenElement(64, "div");
                            __builder.AddAttribute(65, "class", "tw-grid tw-grid-cols-2 tw-divide-x tw-text-center");
                            __builder.OpenElement(66, "span");
                            __builder.AddAttribute(67, "class", "tw-px-2 tw-text-primary tw-text-sm tw-cursor-pointer hover:tw-underline");
                            __builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClearSelectedInputColumns));
                            __builder.AddContent(69, "Clear");
                            __builder.CloseElement();
                            __builder.OpenElement(70, "span");
                            __builder.AddAttribute(71, "class", "tw-px-2 tw-text-primary tw-text-sm tw-cursor-pointer hover:tw-underline");
                            __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSelectAllInputColumns));
                            __builder.AddContent(73, "Select All");
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(74, "div");
                        __builder.AddAttribute(75, "class", "tw-flex tw-items-center tw-space-x-2");
                        __builder.AddMarkupContent(76, "<label class=\"tw-p-0 tw-m-0\">Auto</label>");
                        if (!RefreshAutoInput)
                        {
                            // Toggling calls HandleAutoColumns with the new state.
                            __builder.OpenComponent<SuperToggle>(77);
                            __builder.AddComponentParameter(78, "ToggleState", Calculator.AutoInput);
                            __builder.AddComponentParameter(79, "OnToggled", EventCallback.Factory.Create<bool>(this, HandleAutoColumns));
                            __builder.CloseComponent();
                        }
                        else
                        {
                            // Refresh branch for the toggle: no callback and another sequence
                            // number, so the bound toggle is recreated from Calculator.AutoInput
                            // after a manual pick switches Auto off.
                            __builder.OpenComponent<SuperToggle>(80);
                            __builder.AddComponentParameter(81, "ToggleState", Calculator.AutoInput);
                            __builder.CloseComponent();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    break;
                // Each sentence embeds one input; percent inputs show the Calculated values, while
                // the calculator holds them divided by 100.
                case SettingType.Advanced:
                    __builder.OpenElement(82, "div");
                    __builder.AddAttribute(83, "class", "tw-border tw-rounded-lg tw-border-blue-200 tw-px-4 tw-py-3 tw-my-4");
                    __builder.AddMarkupContent(84, "<h1 class=\"tw--mt-5 tw-w-96 tw-text-center tw-bg-background tw-font-semibold\">Advanced Threshold Configuration (Optional)</h1>");
                    __builder.OpenElement(85, "ul");
                    __builder.AddAttribute(86, "class", "tw-flex tw-flex-col tw-space-y-4 tw-py-3 tw-list-disc tw-list-inside");

                    __builder.OpenElement(87, "li");
                    __builder.AddContent(88, "Consider a value if it increases the likelihood of the selected outcome at least ");
                    __builder.OpenComponent<NaturalLanguageInput<double>>(89);
                    // Multiplier shown as stored, so the Add default reads "at least 1.1 times".
                    __builder.AddComponentParameter(90, "Value", Calculator.LikelihoodIncreaseThreshold);
                    __builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnLikelihoodIncreaseThresholdChanged));
                    // Errors raised by each embedded input go to RaiseException through
                    // HandleOnException.
                    __builder.AddComponentParameter(92, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(93, " times.");
                    __builder.CloseElement();

                    __builder.OpenElement(94, "li");
                    __builder.AddContent(95, "Consider a value if it is associated with at least ");
                    __builder.OpenComponent<NaturalLanguageInput<double>>(96);
                    // Shows the percent as typed: 0.1 here while the calculator holds 0.001.
                    __builder.AddComponentParameter(97, "Value", CalculatedPercentThreshold);
                    __builder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnPercentExplainedThresholdChanged));
                    __builder.AddComponentParameter(99, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(100, "% of cases with the selected outcome.");
                    __builder.CloseElement();

                    __builder.OpenElement(101, "li");
                    __builder.AddContent(102, "Consider a value if it is associated with at least ");
                    __builder.OpenComponent<NaturalLanguageInput<double>>(103);
                    // Plain case count, shown and stored without conversion.
                    __builder.AddComponentParameter(104, "Value", Calculator.MinCaseCount);
                    __builder.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnMinCaseCountChanged));
                    __builder.AddComponentParameter(106, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(107, " cases with the selected outcome.");
                    __builder.CloseElement();

                    __builder.OpenElement(108, "li");
                    __builder.AddContent(109, "Ignore a value if it is associated with less than ");
                    __builder.OpenComponent<NaturalLanguageInput<double>>(110);
                    // Percent of all cases, so 1 here matches a stored MinPercent of 0.01.
                    __builder.AddComponentParameter(111, "Value", CalculatedMinPercent);
                    __builder.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnMinPercentChanged));
                    __builder.AddComponentParameter(113, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(114, "% of all cases.");
                    __builder.CloseElement();

                    __builder.OpenElement(115, "li");
                    __builder.AddContent(116, "Ignore a value if it is associated with ");
                    __builder.OpenComponent<NaturalLanguageInput<double>>(117);
                    // At the Add default of 100 this is stored as 1.0.
                    __builder.AddComponentParameter(118, "Value", CalculatedCategoryPercentThreshold);
                    __builder.AddComponentParameter(119, "ValueChanged", EventCallback.Factory.Create<double>(this, HandleOnCategoryPercentThresholdChanged));
                    __builder.AddComponentParameter(120, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(121, "% of all cases or more.");
                    __builder.CloseElement();

                    __builder.OpenElement(122, "li");
                    __builder.AddContent(123, "Show maximum ");
                    // Integer input stored unchanged by HandleOnMaximumRootCausesChanged; a new
                    // block starts at 20.
                    __builder.OpenComponent<NaturalLanguageInput<int>>(124);
                    __builder.AddComponentParameter(125, "Value", Calculator.MaximumRootCauses);
                    __builder.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<int>(this, HandleOnMaximumRootCausesChanged));
                    __builder.AddComponentParameter(127, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    __builder.CloseComponent();
                    __builder.AddContent(128, " root causes.");
                    __builder.CloseElement();

                    __builder.CloseElement();
                    __builder.CloseElement();
                    break;
            }
        }
        #endregion
    }
}
