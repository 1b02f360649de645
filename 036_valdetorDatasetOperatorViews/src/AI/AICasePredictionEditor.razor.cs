/*
 * Backs a Blazor editor for an AI case-prediction operator. It builds its UI in code: a prediction
 * type, feature columns, a predict value column, training and prediction filters, one new output
 * column, a model id and a Python image. Initialization copies the operator held by
 * DatasetOperatorEditorWrapper into local state, loads both filter lists from their saved text and
 * picks a default image. After that, each change handler writes the edited value onto Operator and
 * calls SaveOperator, which pushes the operator and its serialized settings back to the wrapper.
 * Most handlers then regenerate the title, and any exception is routed to RaiseException instead
 * of escaping.
 */
using valdetor.DatasetOperatorViews.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Engine.Enrichment.Operators.AI;
using valdetor.Engine.Enrichment.Operators.Python;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Studio.Types;

namespace valdetor.DatasetOperatorViews.AI
{
    public class AICasePredictionEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// The working copy of the operator being edited. While it is null, BuildRenderTree draws
        /// nothing, so every render path relies on SetDefaultValuesOnInitialized having assigned it
        /// first.
        /// </summary>
        private OperatorAICasePrediction Operator { get; set; }

        public SuperFilterList TrainingFilterList { get; private set; }
        public SuperCaseView CaseView { get; private set; }

        public List<SuperColumn> ValidFeatureColumns { get; private set; }

        /// <summary>
        /// Starts as an empty list so the prediction type dropdown gets a non-null list even when
        /// no case view was supplied during initialization.
        /// </summary>
        public List<PredictionTypeEnum> ValidPerdictionTypes { get; private set; } = new();

        /// <summary>
        /// Recomputed from the current PredictionType whenever the type changes, so the offered
        /// columns always match the selected type.
        /// </summary>
        public List<SuperColumn> PredictValueColumns { get; private set; }

        public SuperFilterList PerdictionFilterList { get; private set; }

        /// <summary>
        /// Captured during rendering so HandlePerdictionTypesItemChanged can force the predict
        /// value dropdown to refresh after its item list is replaced.
        /// </summary>
        public ValdetorDropdownAttributesSingle ValdetorDropdownAttributePredictRef { get; set; }

        /// <summary>
        /// Holds at most one entry, because the selector runs in single mode and
        /// HandleNewColumnListChange keeps only the first submitted column.
        /// </summary>
        public List<EnricmentColumnInfo> NewColumnList { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Sizes the surrounding wrapper before any state is built, so the editor opens at
                // 85% width and 90% height.
                await DatasetOperatorEditorWrapper.SetWidth("85%");
                await DatasetOperatorEditorWrapper.SetHeight("90%");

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
                // Falls back to a fresh operator when the wrapper holds nothing or holds a
                // different operator type, so the rest of the editor can assume Operator is
                // non-null.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorAICasePrediction ?? new OperatorAICasePrediction();
                TrainingFilterList = new SuperFilterList();
                PerdictionFilterList = new SuperFilterList();

                if (Operator.TrainingFilterList != null)
                {
                    // A non-null filter list with null settings text throws here. The catch below
                    // routes the exception to RaiseException, and the remaining defaults in this
                    // method are then skipped.
                    string filterListString = Operator.TrainingFilterListSettings ?? throw new ArgumentNullException(nameof(Operator.TrainingFilterListSettings));
                    TrainingFilterList.LoadSettingsFromText(filterListString);
                }

                if (Operator.PredictFilterList != null)
                {
                    string filterListString = Operator.PredictFilterListSettings ?? throw new ArgumentNullException(nameof(Operator.PredictFilterListSettings));
                    PerdictionFilterList.LoadSettingsFromText(filterListString);
                }

                // Only fills in an image when none is stored, so a saved choice is never
                // overwritten. The checks run in order: local Python first, then Docker, and
                // otherwise a message string is written so the Python Image input shows why
                // nothing was chosen.
                if (string.IsNullOrEmpty(Operator.DockerImage))
                {
                    if (CyraNexStaticInfo.IsLocalPythonAvailable)
                    {
                        Operator.DockerImage = "LOCAL";
                    }
                    else
                    {
                        if (CyraNexStaticInfo.IsDockerAvailable)
                        {
                            Operator.DockerImage = "valdetor_windows_python3_11:V01";
                        }
                        else
                        {
                            Operator.DockerImage = "Python not configured";
                        }
                    }
                }



                // Without a case view, ValidFeatureColumns and PredictValueColumns stay null and
                // CaseView stays unset. The dropdowns then receive null item lists.
                if (caseView != null)
                {
                    CaseView = caseView;
                    ValidFeatureColumns = OperatorAICasePrediction.GetValidFeatureColumns(caseView)?.ToList();
                    // Column validity depends on the prediction type, so this list is filtered by
                    // the operator's current PredictionType. HandlePerdictionTypesItemChanged
                    // repeats the same call when that type changes.
                    PredictValueColumns = OperatorAICasePrediction.GetValidPredictValueColumns(caseView, Operator.PredictionType)?.ToList();
                    ValidPerdictionTypes = Enum.GetValues<PredictionTypeEnum>().ToList();
                }

                // Seeds the selector with the operator's existing output column, so a reopened
                // editor shows what was saved.
                NewColumnList = new List<EnricmentColumnInfo>();
                if (Operator.NewPredictionColumn != null)
                {
                    NewColumnList.Add(Operator.NewPredictionColumn);
                }

            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandlePerdictionTypesItemChanged()
        {
            // Rebuilds the predict value choices from Operator.PredictionType. This depends on the
            // SelectedItemChanged callback in BuildRenderTree having already stored the new type
            // on the operator.
            PredictValueColumns = OperatorAICasePrediction.GetValidPredictValueColumns(CaseView, Operator.PredictionType)?.ToList();
            // The reference is null until the predict value dropdown has rendered once, so the
            // refresh is skipped before that.
            if (ValdetorDropdownAttributePredictRef != null)
            {
                await ValdetorDropdownAttributePredictRef.Refresh();
            }
        }

        private async Task HandleFeatureColumnsItemsChanged(SuperColumn[] values)
        {
            try
            {
                if (Operator != null)
                {
                    // A null selection is stored as an empty array rather than null, so the saved
                    // settings always carry a list.
                    if (values == null)
                    {
                        Operator.FeatureColumnList = [];
                    }
                    else
                    {
                        // Keeps only column names and turns a missing name into an empty string.
                        // For example, columns named A and one with a null name give ["A", ""].
                        Operator.FeatureColumnList = values.Select(x => x.ColumnName ?? "").ToArray();
                    }
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnPerdictionFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                PerdictionFilterList = filterList;
                // The local list and the operator's list are set to the same instance before
                // saving, so the serialized settings include the new prediction filters.
                Operator.PredictFilterList = PerdictionFilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleOnTrainingFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                TrainingFilterList = filterList;
                // Same pattern as the prediction filters: the operator receives the edited
                // training filter list before SaveOperator serializes it.
                Operator.TrainingFilterList = TrainingFilterList;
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
                // Clears any earlier messages, saves the current operator and passes true to
                // NotifyParent. No field is actually checked here.
                ValidationErrorMessages = [];
                SaveOperator();
                NotifyParent(true);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private async Task HandleNewColumnListChange(List<EnricmentColumnInfo> columnInfo)
        {
            if (Operator != null)
            {
                NewColumnList = [];
                // An empty or null submission clears the output column. For a list of two columns,
                // only the first is kept and stored on the operator.
                if (columnInfo?.FirstOrDefault() != null)
                {
                    NewColumnList.Add(columnInfo.First());
                    Operator.NewPredictionColumn = columnInfo.First();
                }
                else
                {
                    Operator.NewPredictionColumn = null;
                }
                SaveOperator();
                await AutoGenerateTitle();
            }
        }

        private void SaveOperator()
        {
            // Both the operator object and its text form are written back to the wrapper. If
            // Operator were null, Settings would become null as well.
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator?.SaveSettingsToString();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Guards against rendering before initialization has created the operator.
            if (Operator == null)
            {
                return;
            }

            // Sequence numbers are fixed literals because Blazor's diffing matches rendered frames
            // by them. They must stay unique and stable within this method when elements are added
            // or moved.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-space-y-3 ");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-3");

            builder.OpenComponent<ValdetorDropdownEnumSingle<PredictionTypeEnum>>(6);
            builder.AddComponentParameter(7, "LabelText", "Prediction Type");
            builder.AddComponentParameter(8, "Items", ValidPerdictionTypes);
            // Two callbacks are wired here. SelectedItemChanged stores the chosen type on the
            // operator, and OnSelectedItemChanged then recomputes the predict value columns.
            builder.AddComponentParameter(9, "OnSelectedItemChanged", EventCallback.Factory.Create<PredictionTypeEnum>(this, HandlePerdictionTypesItemChanged));
            builder.AddComponentParameter(10, "SelectedItem", Operator.PredictionType);
            builder.AddComponentParameter(11, "SelectedItemChanged", EventCallback.Factory.Create<PredictionTypeEnum>(this, value => Operator.PredictionType = value));
            builder.CloseComponent();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorDropdownAttributesMulti>(16);
            builder.AddComponentParameter(17, "LabelText", "Feature Columns");
            builder.AddComponentParameter(18, "Items", ValidFeatureColumns);
            builder.AddComponentParameter(19, "OnSelectedItemsChanged", EventCallback.Factory.Create<SuperColumn[]>(this, HandleFeatureColumnsItemsChanged));
            // The selection is bound by column name. SelectedItemNamesChanged stores the names
            // directly, while OnSelectedItemsChanged also saves and regenerates the title.
            builder.AddComponentParameter(20, "SelectedItemNames", Operator.FeatureColumnList);
            builder.AddComponentParameter(21, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, value => Operator.FeatureColumnList = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorDropdownAttributesSingle>(24);
            builder.AddComponentParameter(25, "LabelText", "Predict Value Column");
            builder.AddComponentParameter(26, "Items", PredictValueColumns);
            builder.AddComponentParameter(27, "SelectedItemName", Operator.PredictValueColumnName);
            // Changing the predict value column only updates Operator. Nothing is pushed to the
            // wrapper until another handler or ValidateInputSettings calls SaveOperator.
            builder.AddComponentParameter(28, "SelectedItemNameChanged", EventCallback.Factory.Create<string>(this, value => Operator.PredictValueColumnName = value));
            // Keeps a handle on this dropdown so its items can be refreshed when the prediction
            // type changes.
            builder.AddComponentReferenceCapture(29, value => ValdetorDropdownAttributePredictRef = (ValdetorDropdownAttributesSingle)value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-w-full tw-flex tw-items-start tw-space-x-3");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-flex-1 tw-flex-col tw-space-y-2");
            builder.OpenComponent<ValdetorLabel>(34);
            builder.AddComponentParameter(35, "LabelText", "Training Filters");
            builder.CloseComponent();
            builder.OpenComponent<SuperFilter>(36);
            builder.AddComponentParameter(37, "Filters", TrainingFilterList);
            // Both filter editors read their columns from the wrapper's case view, not from the
            // CaseView property, so they still receive it when the property was never set.
            builder.AddComponentParameter(38, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(39, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnTrainingFilterListChanged));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-flex-1 tw-flex-col tw-space-y-2");
            builder.OpenComponent<ValdetorLabel>(42);
            builder.AddComponentParameter(43, "LabelText", "Prediction Filters");
            builder.CloseComponent();
            builder.OpenComponent<SuperFilter>(44);
            builder.AddComponentParameter(45, "Filters", PerdictionFilterList);
            builder.AddComponentParameter(46, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            builder.AddComponentParameter(47, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnPerdictionFilterListChanged));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "tw-w-full tw-h-36 tw-flex tw-flex-col tw-space-y-2");
            builder.OpenComponent<NewColumnSelector>(50);
            builder.AddComponentParameter(51, "CaseView", DatasetOperatorEditorWrapper.CaseView);
            // Single mode limits the selector to one new column, which matches the single
            // NewPredictionColumn on the operator.
            builder.AddComponentParameter(52, "SingleMode", true);
            builder.AddComponentParameter(53, "OnSubmit", EventCallback.Factory.Create<List<EnricmentColumnInfo>>(this, HandleNewColumnListChange));
            builder.AddComponentParameter(54, "NewColumnList", NewColumnList);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorSimpleInputGuid>(59);
            builder.AddComponentParameter(60, "LabelText", "Model Id");
            // SaveOperator takes no parameters, so the new Guid is ignored here. The value reaches
            // the operator through ValueChanged, and this callback only persists the operator.
            builder.AddComponentParameter(61, "OnValueChanged", EventCallback.Factory.Create<Guid?>(this, SaveOperator));
            builder.AddComponentParameter(62, "Value", Operator.EnrichmentModelId);
            builder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Operator.EnrichmentModelId = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorSimpleInputText>(66);
            builder.AddComponentParameter(67, "LabelText", "Python Image");
            // Works the same way as the model id input: ValueChanged writes the image text, and
            // OnValueChanged calls SaveOperator to push the settings to the wrapper.
            builder.AddComponentParameter(68, "OnValueChanged", EventCallback.Factory.Create<string>(this, SaveOperator));
            builder.AddComponentParameter(69, "Value", Operator.DockerImage);
            builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Operator.DockerImage = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Closes the three nested layout divs opened at the start of the method, innermost
            // first.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
