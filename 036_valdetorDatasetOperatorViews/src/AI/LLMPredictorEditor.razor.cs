/*
 * Backs an editor for an LLM classification enrichment operator. It takes the operator held by the
 * editor wrapper, or a new one, and restores its filter settings and categories. It also lists the
 * case and event columns that can be picked. Each user change to categories, attributes or filters
 * is written into the operator and pushed straight back to the wrapper through SaveOperator;
 * attribute and filter changes also regenerate the title. ValidateInputSettings checks the
 * operator, saves it and reports the result to the parent.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Enrichment.Operators.AI;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.AI
{
    public partial class LLMPredictorEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Working instance edited by every handler. Handlers check it for null before writing, and
        /// SaveOperator does nothing while it is null.
        /// </summary>
        private EnrichmentLLMPredictor Operator { get; set; }
        public SuperFilterList FilterList { get; private set; }
        public SuperCaseView CaseView { get; private set; }

        /// <summary>
        /// List of valid case attribute columns from the dataset
        /// </summary>
        public List<SuperColumn> ValidCaseColumns { get; private set; }

        /// <summary>
        /// List of valid event attribute columns from the dataset
        /// </summary>
        public List<SuperColumn> ValidEventColumns { get; private set; }

        /// <summary>
        /// List of defined categories for classification
        /// </summary>
        public List<string> CategoryList { get; private set; } = new List<string>();

        /// <summary>
        /// New category being typed by the user
        /// </summary>
        public string NewCategoryInput { get; set; } = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Sizing and default setup share one try block, so an exception while sizing also
                // skips SetDefaultValuesOnInitialized.
                await DatasetOperatorEditorWrapper.SetWidth("75%");
                await DatasetOperatorEditorWrapper.SetHeight("85%");
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            try
            {
                // A missing operator, or one of another type, is replaced by a default
                // EnrichmentLLMPredictor. Past this line the editor has an operator to edit.
                Operator = DatasetOperatorEditorWrapper.Operator as EnrichmentLLMPredictor ?? new EnrichmentLLMPredictor();
                FilterList = new SuperFilterList();

                // Null or empty settings text leaves the new filter list empty. The list is not
                // put into the operator until a filter change arrives.
                if (!string.IsNullOrEmpty(Operator.FilterListSettings))
                {
                    FilterList.LoadSettingsFromText(Operator.FilterListSettings);
                }

                // Copied into a separate editable list; the operator's array is refreshed from it
                // by UpdateOperatorCategories. Null categories give an empty list.
                CategoryList = Operator.Categories?.ToList() ?? new List<string>();

                // Without a case view, CaseView and both column lists stay null.
                if (caseView != null)
                {
                    CaseView = caseView;

                    // Populate valid case columns (excluding case ID)
                    ValidCaseColumns = caseView.Log.CaseTable.ColumnList
                        .Where(c => c.ColumnName != caseView.Log.CaseTable.CaseIdColumnName)
                        .OrderBy(c => c.ColumnName)
                        .ToList();

                    // Populate valid event columns (excluding activity and timestamp)
                    ValidEventColumns = caseView.Log.EventTable.ColumnList
                        .Where(c => c.ColumnName != caseView.Log.EventTable.ActivityColumnName &&
                                   c.ColumnName != caseView.Log.EventTable.TimeColumnName)
                        .OrderBy(c => c.ColumnName)
                        .ToList();
                }

                // Set default new attribute name if empty
                if (string.IsNullOrEmpty(Operator.NewAttributeName))
                {
                    // Only null or empty names get this default. A whitespace-only name is kept
                    // and then rejected by validation.
                    Operator.NewAttributeName = "LLM_Classification";
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void AddCategory()
        {
            try
            {
                // Whitespace-only input is ignored and left in the input box.
                if (!string.IsNullOrWhiteSpace(NewCategoryInput))
                {
                    var category = NewCategoryInput.Trim();
                    // Matching happens after trimming and ignores case, so " Urgent " is skipped
                    // when "urgent" already exists. The input is cleared either way.
                    if (!CategoryList.Contains(category, StringComparer.OrdinalIgnoreCase))
                    {
                        CategoryList.Add(category);
                        UpdateOperatorCategories();
                        SaveOperator();
                    }
                    NewCategoryInput = string.Empty;
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Enter submits the typed category through AddCategory; other keys do nothing.
        /// </summary>
        private void HandleCategoryKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                AddCategory();
            }
        }

        private void RemoveCategory(string category)
        {
            try
            {
                // Remove uses case-sensitive equality and drops only the first match. The operator
                // is updated and saved even when nothing was removed.
                CategoryList.Remove(category);
                UpdateOperatorCategories();
                SaveOperator();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void UpdateOperatorCategories()
        {
            if (Operator != null)
            {
                // Assigns a new array snapshot, so later list edits reach the operator only
                // through another call here.
                Operator.Categories = CategoryList.ToArray();
            }
        }

        private async Task HandleCaseAttributesChanged(SuperColumn[] values)
        {
            try
            {
                if (Operator != null)
                {
                    // Only column names are stored; a null selection clears the list to an empty
                    // array.
                    Operator.CaseAttributeColumnList = values?.Select(x => x.ColumnName).ToArray() ?? Array.Empty<string>();
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleEventAttributesChanged(SuperColumn[] values)
        {
            try
            {
                if (Operator != null)
                {
                    // Mirrors the case attribute handler for event columns, including the empty
                    // array on a null selection.
                    Operator.EventAttributeColumnList = values?.Select(x => x.ColumnName).ToArray() ?? Array.Empty<string>();
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                // Kept locally even without an operator; when one exists it gets the same list
                // object, which SaveOperator then serializes.
                FilterList = filterList;
                if (Operator != null)
                {
                    Operator.FilterList = FilterList;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public override void ValidateInputSettings()
        {
            try
            {
                // A fresh list each run keeps messages from earlier validations from lingering.
                ValidationErrorMessages = new List<string>();

                if (Operator == null)
                {
                    ValidationErrorMessages.Add("Operator is not initialized");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Operator.NewAttributeName))
                    {
                        ValidationErrorMessages.Add("New Attribute Name is required");
                    }

                    // Counts the operator's array, not CategoryList. One category fails this rule;
                    // two or more pass.
                    if (Operator.Categories == null || Operator.Categories.Length < 2)
                    {
                        ValidationErrorMessages.Add("At least 2 categories are required for classification");
                    }

                    // At least one attribute selection should be made
                    if ((Operator.CaseAttributeColumnList == null || Operator.CaseAttributeColumnList.Length == 0) &&
                        (Operator.EventAttributeColumnList == null || Operator.EventAttributeColumnList.Length == 0))
                    {
                        ValidationErrorMessages.Add("At least one case or event attribute must be selected");
                    }
                }

                // Saves even when validation fails, so the wrapper holds the current settings. The
                // parent is told the input is valid only when no message was added.
                SaveOperator();
                NotifyParent(ValidationErrorMessages.Count == 0);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SaveOperator()
        {
            if (Operator != null)
            {
                DatasetOperatorEditorWrapper.Operator = (IEnrichmentOperator)Operator;
                // Settings are serialized from the same operator just assigned, which keeps the
                // wrapper's Operator and Settings in step after each change.
                DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
            }
        }
    }
}
