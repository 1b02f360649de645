/*
 * Builds a Blazor editor for a follows filter. On the first render it fills a fresh FilterFollows,
 * either from defaults or from the block being edited. It then gathers the event attribute columns
 * and the distinct values of the chosen attribute, and only afterwards marks itself Ready so the
 * form is drawn. The dropdowns and the checkbox write straight into that Filter instance, and
 * changing the attribute reloads the value list and clears both chosen activities.
 * ValidateInputSettings serialises the filter into the wrapper's settings and reports validity to
 * the parent, while GetParameters summarises a saved block for a configuration table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;

namespace valdetor.FilterViews.Follows.Follows
{
    public class FilterFollowsEditor : ValdetorFilterEditorBase
    {
        #region Properties

        /// <summary>
        /// Working copy edited by the form. It is created in SetDefaultValues and returned by
        /// GetFilter, so it stays null until first-render setup has run.
        /// </summary>
        private FilterFollows Filter { get; set; }
        /// <summary>
        /// Distinct values of the column named by Filter.AttributeName, shared by both the First
        /// and the Follows dropdowns.
        /// </summary>
        public List<string> ActivityNames { get; set; }
        public List<SuperColumn> EventAttributeColumns { get; set; }

        public List<FollowMethodEnum> AllFollowMethods { get; set; }
        public FilterFollowsValidator FilterValidator { get; set; }

        /// <summary>
        /// While true, BuildRenderTree leaves out the First, Follows and compare dropdowns;
        /// OnAttributeNameChanged sets it around the reload of ActivityNames.
        /// </summary>
        private bool ResetActivityNames { get; set; }

        /// <summary>
        /// Flag to indicate that the filter is ready to render.
        /// </summary>
        public bool Ready { get; private set; }

        #endregion

        #region Blazor

        protected override void OnInitialized()
        {
        }

        /// <summary>
        /// Setup is deferred to the first render and needs EditorWrapper and its CaseView. A
        /// missing one, or any failure in SetDefaultValues, goes to RaiseException, Ready stays
        /// false, and nothing is drawn.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    ArgumentNullException.ThrowIfNull(this.EditorWrapper, nameof(EditorWrapper));
                    ArgumentNullException.ThrowIfNull(EditorWrapper.CaseView, nameof(EditorWrapper.CaseView));
                    SetDefaultValues(EditorWrapper.CaseView);
                    Ready = true;
                    // Yields once before the re-render is queued through the dispatcher, so the
                    // form appears with the loaded values.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        /// <summary>
        /// Draws nothing until Ready. Each component keeps fixed literal sequence numbers, so
        /// showing or hiding one conditional block does not renumber the others during Blazor's
        /// diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Ready)
                return;

            if (EventAttributeColumns != null)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(0);
                builder.AddComponentParameter(1, "LabelText", "Attribute");
                builder.AddComponentParameter(2, "Items", EventAttributeColumns);
                // Choosing an attribute goes through OnAttributeNameChanged so the activity values
                // are reloaded; the SelectedItemNameChanged binding below also stores the name
                // directly.
                builder.AddComponentParameter(3, "OnSelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, x => OnAttributeNameChanged(x, false)));
                builder.AddComponentParameter(4, "SelectedItemName", Filter.AttributeName);
                builder.AddComponentParameter(5, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Filter.AttributeName = value));
                builder.CloseComponent();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-grid tw-grid-cols-2 tw-gap-4");

            // Both activity dropdowns read from the same ActivityNames list and bind separately to
            // ActivityFirst and ActivityFollows.
            if (ActivityNames != null && !ResetActivityNames)
            {
                builder.OpenComponent<ValdetorDropdownTextSingle>(8);
                builder.AddComponentParameter(9, "LabelText", "First");
                builder.AddComponentParameter(10, "Items", ActivityNames);
                builder.AddComponentParameter(11, "ItemsChanged",
                    EventCallback.Factory.Create<List<string>>(this, value => ActivityNames = value));
                builder.AddComponentParameter(12, "SelectedItem", Filter.ActivityFirst);
                builder.AddComponentParameter(13, "SelectedItemChanged",
                    EventCallback.Factory.Create<string>(this, value => Filter.ActivityFirst = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorDropdownTextSingle>(14);
                builder.AddComponentParameter(15, "LabelText", "Follows");
                builder.AddComponentParameter(16, "Items", ActivityNames);
                builder.AddComponentParameter(17, "ItemsChanged",
                    EventCallback.Factory.Create<List<string>>(this, value => ActivityNames = value));
                builder.AddComponentParameter(18, "SelectedItem", Filter.ActivityFollows);
                builder.AddComponentParameter(19, "SelectedItemChanged",
                    EventCallback.Factory.Create<string>(this, value => Filter.ActivityFollows = value));
                builder.CloseComponent();
            }

            if (EventAttributeColumns != null && !ResetActivityNames)
            {
                builder.OpenComponent<ValdetorDropdownAttributesSingle>(20);
                builder.AddComponentParameter(21, "LabelText", "Compare Field Value (Optional)");
                builder.AddComponentParameter(22, "Items", EventAttributeColumns);
                builder.AddComponentParameter(23, "SelectedItemName", Filter.CompareAttributeName);
                builder.AddComponentParameter(24, "SelectedItemNameChanged",
                    EventCallback.Factory.Create<string>(this, value => Filter.CompareAttributeName = value));
                builder.CloseComponent();
            }

            builder.CloseElement();

            if (AllFollowMethods != null)
            {
                builder.OpenComponent<ValdetorDropdownEnumSingle<FollowMethodEnum>>(25);
                builder.AddComponentParameter(26, "Items", AllFollowMethods);
                builder.AddComponentParameter(27, "LabelText", "Follow Method");
                // AllowNulls lets the follow method dropdown show no selection.
                builder.AddComponentParameter(28, "AllowNulls", true);
                builder.AddComponentParameter(29, "SelectedItem", Filter.FollowMethod);
                builder.AddComponentParameter(30, "SelectedItemChanged",
                    EventCallback.Factory.Create<FollowMethodEnum>(this, value => Filter.FollowMethod = value));
                builder.CloseComponent();
            }

            builder.OpenComponent<ValdetorSimpleInputCheckbox>(31);
            builder.AddComponentParameter(32, "LabelText", "Remove selected cases");
            builder.AddComponentParameter(33, "Value", Filter.RemoveFilter);
            builder.AddComponentParameter(34, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, value => Filter.RemoveFilter = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Completes at once without producing or changing a title.
        /// </summary>
        public override async Task AutoGenerateTitle()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Get the names and settings to display in the Configuration table.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            // Only a FilterBlock that holds a FilterFollows is summarised; any other block gives
            // an empty dictionary. Both attribute names pass through GetAttributeDisplayName, and
            // RemoveFilter reads as Removed or Kept.
            if (block is FilterBlock filterBlock && filterBlock.Filter is FilterFollows filterFollows)
                return new Dictionary<string, object>
                {
                    {"Attribute Name", GetAttributeDisplayName(filterFollows.AttributeName, block)},
                    {"Activity First", filterFollows.ActivityFirst},
                    {"Activity Follows", filterFollows.ActivityFollows},
                    {"Follow Method", filterFollows.FollowMethod},
                    {"Compare Attribute Name", GetAttributeDisplayName(filterFollows.CompareAttributeName, block)},
                    {"Cases", filterFollows.RemoveFilter ? "Removed" : "Kept"}
                };

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Set the default values back to their original preferences.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // A new filter is built on every call, so Edit copies the six stored fields into it
            // and leaves the saved block's filter untouched until settings are written back.
            Filter = new FilterFollows();
            FilterValidator = new FilterFollowsValidator();
            AllFollowMethods = GetFollowMethods();
            EventAttributeColumns = FilterFollows.GetValidSuperColumns(caseView).ToList();

            switch (EditorWrapper.SettingsViewState)
            {
                // Add only presets EventuallyFollows; any other state keeps the new filter's own
                // defaults.
                case ESettingsViewState.Add:
                    Filter.FollowMethod = FollowMethodEnum.EventuallyFollows;
                    break;
                case ESettingsViewState.Edit:
                    // Relies on an Edit wrapper carrying a FilterBlock whose filter is a
                    // FilterFollows; otherwise the cast or the field reads throw, and the
                    // exception ends up in RaiseException from OnAfterRender.
                    var filterFollows = ((FilterBlock) EditorWrapper.ExistingBlock).Filter as FilterFollows;
                    Filter.ActivityFirst = filterFollows.ActivityFirst;
                    Filter.ActivityFollows = filterFollows.ActivityFollows;
                    Filter.FollowMethod = filterFollows.FollowMethod;
                    Filter.RemoveFilter = filterFollows.RemoveFilter;
                    Filter.AttributeName = filterFollows.AttributeName;
                    Filter.CompareAttributeName = filterFollows.CompareAttributeName;
                    break;
            }

            // An empty attribute falls back to the log's activity column, so by default the First
            // and Follows lists hold activity names.
            if (string.IsNullOrEmpty(Filter.AttributeName))
            {
                Filter.AttributeName = caseView.Log.EventTable.ActivityColumnName;
            }

            ActivityNames = GetColumnNamesOrdered(caseView, Filter.AttributeName).ToList();

            // Validates once so the parent learns at once whether the starting filter is valid.
            ValidateInputSettings();
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // Settings are written before validation runs, so the wrapper holds the current
                // filter even when it fails validation.
                EditorWrapper.Settings = Filter.SaveSettingsToString();
                var validationResult = FilterValidator.Validate(Filter);
                if (!validationResult.IsValid)
                {
                    // Collects each failure's message; the parent is then told the filter is
                    // invalid.
                    ValidationErrorMessages = validationResult.Errors
                        .Select(failure => failure.ErrorMessage)
                        .ToList();
                    NotifyParent(validationResult.IsValid);
                }
                else
                {
                    NotifyParent(validationResult.IsValid);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override IFilter GetFilter()
        {
            return Filter;
        }

        #endregion


        #region HelperMethods

        /// <summary>
        /// The engine's follow methods, in the order shown in the Follow Method dropdown; the
        /// "not" cases are the same methods with "Remove selected cases" checked.
        /// </summary>
        private List<FollowMethodEnum> GetFollowMethods()
        {
            return new List<FollowMethodEnum>
            {
                FollowMethodEnum.EventuallyFollows,
                FollowMethodEnum.DirectlyFollows,
                FollowMethodEnum.EventuallyFollowsFirstToLast,
                FollowMethodEnum.SameTimes,
                FollowMethodEnum.SameDates
            };
        }

        /// <summary>
        /// Returns the distinct string values of the given column across all events, sorted with
        /// the default string comparer. Values that are null or not strings are skipped; for
        /// example B, A, B and a number give [A, B]. On any exception the error is raised and an
        /// empty array is returned.
        /// </summary>
        private string[] GetColumnNamesOrdered(SuperCaseView caseView, string eventColumnName)
        {
            try
            {
                var stuff = new List<string>();
                var enumerable = caseView.GetAllEvents().Where(e => e.GetValue(eventColumnName) as string != null)
                    .Select(e => e.GetValue(eventColumnName) as string)
                    .Distinct()
                    .OrderBy(p => p);

                stuff.AddRange(enumerable.ToArray());

                return stuff
                    .OrderBy(p => p)
                    .ToArray();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// The firstRenderEdit argument is not used. A non-empty name reloads the values and clears
        /// ActivityFirst and ActivityFollows, because old selections may not exist in the new
        /// column; an empty name only blanks AttributeName and keeps the current list.
        /// </summary>
        private void OnAttributeNameChanged(string e, bool firstRenderEdit = false)
        {
            try
            {
                var newValue = e;
                if (!string.IsNullOrEmpty(newValue))
                {
                    // Raised around the reload so the activity and compare dropdowns are left out
                    // while the list is replaced, then shown again with the new items.
                    ResetActivityNames = true;

                    StateHasChanged();

                    ActivityNames = GetColumnNamesOrdered(EditorWrapper.CaseView, newValue).ToList();
                    Filter.AttributeName = newValue;
                    Filter.ActivityFirst = "";
                    Filter.ActivityFollows = "";

                    ResetActivityNames = false;
                    StateHasChanged();
                }
                else
                {
                    Filter.AttributeName = "";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        #endregion
    }
}
