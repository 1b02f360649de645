/*
 * Renders a Blazor dialog, built by hand with RenderTreeBuilder, that creates a new
 * AggregationSettings entry or edits an existing one for a pivot one-row view. OnInitialized picks
 * the mode. A supplied AggregationSetting is edited in place; otherwise a fresh object is used.
 * Changes to the function, value column or activity update the Show* flags that BuildBody reads.
 * They then regenerate the column name through GenerateTitle, which runs the duplicate-name check
 * against Settings. The footer button stays disabled while a duplicate warning exists, and
 * HandleAddNewItem checks again before raising OnEdit or OnAdd.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Types.Helpers;



namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public class AggregationSettingsDialog : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public AggregationSettings AggregationSetting { get; set; }

        [Parameter]
        public List<AggregationSettings> Settings { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public EventCallback<AggregationSettings> OnAdd { get; set; }

        [Parameter]
        public EventCallback<AggregationSettings> OnEdit { get; set; }

        [Inject]
        public MessageService MessageService { get; set; }

        public Dictionary<string, System.Type> ColumnMap { get; set; } 

        /// <summary>
        /// The object every control writes into; in edit mode it is the same reference as
        /// AggregationSetting, so changes apply to the caller's object before Update is pressed.
        /// </summary>
        public AggregationSettings CurrentAggregationSetting { get; private set; }

        public List<EnumAggregateFunction> AggregationFuntions { get; private set; }

        /// <summary>
        /// Filled only by the column-dropdown handler, from the valid selections for the chosen
        /// column.
        /// </summary>
        public List<EventSelectionType> ActivitySelections { get; private set; }

        public List<string> Activities { get; private set; }

        /// <summary>
        /// These Show* flags decide which optional dropdowns BuildBody renders; only the handlers
        /// below change them.
        /// </summary>
        public bool ShowActivityInput { get; private set; }

        /// <summary>
        /// An empty string means no clash; any other value shows a red notice and disables the
        /// footer button.
        /// </summary>
        public string DuplicateWarningMessage { get; private set; }

        public bool EditMode { get; private set; }

        /// <summary>
        /// Valid columns for the current function, sorted by DisplayName; null when the engine
        /// returns null.
        /// </summary>
        public List<SuperColumn> ValueColumns { get; private set; }

        public bool ShowValueColumnSelector { get; private set; }
        public bool ShowActivitySelection { get; private set; }
        /// <summary>
        /// The resolved column, used for the dropdown's selected name and for the generated title.
        /// </summary>
        public SuperColumn ValueColumn { get; private set; }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            CurrentAggregationSetting = new AggregationSettings();
            this.AggregationFuntions = valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow.CalculatorPivotOneRow.GetValidAggregateFunctions().ToList();
            // Null when CaseView is null, which leaves the activity dropdown without items.
            this.Activities = this.CaseView?.GetAllActivities().ToList();

            if (AggregationSetting != null)
            {
                this.EditMode = true;
                // Reference assignment, so the edited setting and the caller's entry are one
                // object.
                this.CurrentAggregationSetting = this.AggregationSetting;  
                // Sets up flags from the stored function without clearing any stored fields, so a
                // saved column and activity survive opening the dialog.
                this.InitializeAggregationSetting();
            }
            else
            {
                // Only create mode generates a name here; edit mode keeps the name already saved.
                GenerateTitle();
            }
        }

        /// <summary>
        /// Mirrors HandleAggregationFuntionChanged's flag logic but never resets ActivityName,
        /// ActivitySelection or ValueColumnName, and does not regenerate the title.
        /// </summary>
        private void InitializeAggregationSetting()
        {
            this.ValueColumns = valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow.CalculatorPivotOneRow.GetValidValueColumns(this.CurrentAggregationSetting.AggregateFunction, this.CaseView)?.OrderBy(x => x.DisplayName).ToList();
            switch (this.CurrentAggregationSetting.AggregateFunction)
            {
                // Plain counts need neither a value column nor an activity.
                case EnumAggregateFunction.Count:
                case EnumAggregateFunction.CountDistinct:
                    {
                        this.ShowActivityInput = false;
                        this.ShowValueColumnSelector = false;
                        this.ShowActivitySelection = false;
                        break;
                    }

                // Only the activity dropdown is shown; no value column applies.
                case EnumAggregateFunction.CountDistinctWithActivity:
                    {
                        this.ShowActivityInput = true;
                        this.ShowValueColumnSelector = false;
                        this.ShowActivitySelection = false;
                        break;
                    }

                case EnumAggregateFunction.Sum:
                case EnumAggregateFunction.Average:
                case EnumAggregateFunction.Median:
                case EnumAggregateFunction.Maximum:
                case EnumAggregateFunction.Minimum:
                    {
                        // The column dropdown is shown. The call below resolves the stored column
                        // name and, for an event-sourced column, turns on both activity controls.
                        this.ShowValueColumnSelector = true;

                        this.HandleValueColumnChanged();
                        break;
                    }

                case EnumAggregateFunction.First:
                case EnumAggregateFunction.Last:
                    {
                        // Same as above, except excludeActivitySelection keeps the Activity
                        // Selection dropdown hidden even for event-sourced columns.
                        this.ShowValueColumnSelector = true;

                        this.HandleValueColumnChanged(excludeActivitySelection: true);
                        break;
                    }

                case EnumAggregateFunction.UserList:
                    {
                        this.ShowValueColumnSelector = true;

                        this.HandleValueColumnChanged(excludeActivitySelection: true);
                        break;
                    }

            }

        }

        /// <summary>
        /// Reads the function from CurrentAggregationSetting, so it depends on the dropdown's
        /// SelectedItemChanged callback having stored the new value first.
        /// </summary>
        private void HandleAggregationFuntionChanged()
        {
            // The valid columns depend on the function, so the list is fetched again on every
            // change.
            this.ValueColumns = valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow.CalculatorPivotOneRow.GetValidValueColumns(this.CurrentAggregationSetting.AggregateFunction, this.CaseView)?.OrderBy(x => x.DisplayName).ToList();
            switch (this.CurrentAggregationSetting.AggregateFunction)
            {
                case EnumAggregateFunction.Count:
                case EnumAggregateFunction.CountDistinct:
                    {
                        this.ShowActivityInput = false;
                        this.ShowValueColumnSelector = false;
                        this.ShowActivitySelection = false;
                        // Stored values are cleared so a column or activity chosen under the
                        // previous function is not saved with a count.
                        this.CurrentAggregationSetting.ActivityName = null;
                        this.CurrentAggregationSetting.ActivitySelection = EventSelectionType.All;
                        this.CurrentAggregationSetting.ValueColumnName = null;
                        break;
                    }

                case EnumAggregateFunction.CountDistinctWithActivity:
                    {
                        this.ShowActivityInput = true;
                        this.ShowValueColumnSelector = false;
                        this.ShowActivitySelection = false;
                        this.CurrentAggregationSetting.ActivityName = null;
                        this.CurrentAggregationSetting.ActivitySelection = EventSelectionType.All;
                        this.CurrentAggregationSetting.ValueColumnName = null;
                        break;
                    }

                case EnumAggregateFunction.Sum:
                case EnumAggregateFunction.Average:
                case EnumAggregateFunction.Median:
                case EnumAggregateFunction.Maximum:
                case EnumAggregateFunction.Minimum:
                    {
                        this.ShowValueColumnSelector = true;

                        // Re-resolves whatever column name is still stored, which may be one left
                        // over from the previous function.
                        this.HandleValueColumnChanged();

                        bool isValueColumnEventAttribute = this.IsValueColumnEventAttribute();

                        // An activity filter is kept only for an event-sourced column. For
                        // example, switching from Count to Sum leaves ValueColumnName null, so
                        // this clears ActivityName and resets ActivitySelection to All.
                        if (!isValueColumnEventAttribute)
                        {
                            this.CurrentAggregationSetting.ActivityName = null;
                            this.CurrentAggregationSetting.ActivitySelection = EventSelectionType.All;
                        }

                        break;
                    }

                case EnumAggregateFunction.First:
                case EnumAggregateFunction.Last:
                    {
                        this.ShowValueColumnSelector = true;

                        this.HandleValueColumnChanged(excludeActivitySelection: true);

                        bool isValueColumnEventAttribute = this.IsValueColumnEventAttribute();

                        if (!isValueColumnEventAttribute)
                        {
                            this.CurrentAggregationSetting.ActivityName = null;
                            this.CurrentAggregationSetting.ActivitySelection = EventSelectionType.All;
                        }
                        break;
                    }

                case EnumAggregateFunction.UserList:
                    {
                        this.ShowValueColumnSelector = true;

                        this.HandleValueColumnChanged(excludeActivitySelection: true);

                        bool isValueColumnEventAttribute = this.IsValueColumnEventAttribute();

                        if (!isValueColumnEventAttribute)
                        {
                            this.CurrentAggregationSetting.ActivityName = null;
                            this.CurrentAggregationSetting.ActivitySelection = EventSelectionType.All;
                        }

                        break;
                    }

            }

            // Overwrites AggregateColumnName with the generated text, so a hand-typed name is
            // replaced whenever the function changes.
            GenerateTitle();
        }

        /// <summary>
        /// Composes "&lt;function&gt; &lt;column&gt; for activity &lt;activity&gt;" from whichever
        /// parts are set and trims the result. For example, display names "Sum", "Amount" and
        /// "Approve" give "Sum Amount for activity Approve"; with no activity the trailing space is
        /// trimmed, giving "Sum Amount".
        /// </summary>
        private void GenerateTitle()
        {
            StringBuilder stringBuilder = new StringBuilder();

            if(this.CurrentAggregationSetting?.AggregateFunction != null)
            {
                stringBuilder.Append(this.CurrentAggregationSetting.AggregateFunction.GetDisplayName());
                stringBuilder.Append(' ');
            }

            if(this.ValueColumn != null)
            {
                stringBuilder.Append(this.ValueColumn.DisplayName);
                stringBuilder.Append(' ');
            }

            if (!string.IsNullOrWhiteSpace(this.CurrentAggregationSetting?.ActivityName))
            {
                // Uses the log's display name for the activity when a log is available, otherwise
                // the raw stored activity name.
                if (this.CaseView?.Log != null)
                {
                    var activityDisplayName = this.CaseView?.Log.GetActivityDisplayName(this.CurrentAggregationSetting.ActivityName);
                    stringBuilder.Append($"for activity {activityDisplayName}");
                }
                else
                {
                    stringBuilder.Append($"for activity {this.CurrentAggregationSetting.ActivityName}");
                }
            }

            if(this.CurrentAggregationSetting != null)
            {
                this.CurrentAggregationSetting.AggregateColumnName = stringBuilder.ToString().Trim();
            }

            // Every regenerated name goes straight through the duplicate check, so the warning
            // always tracks the latest title.
            this.HandleColumnNameChanged();
        }

        /// <summary>
        /// Also wired to the name input's OnValueChanged, so typed names are checked too. Names are
        /// compared with ==, which is exact and case-sensitive.
        /// </summary>
        private void HandleColumnNameChanged()
        {
            if (this.Settings != null)
            {
                bool duplicateFound = false;
                if (EditMode)
                {
                    // In edit mode, a match counts only when it belongs to a different entry, so
                    // the edited entry's own unchanged name is not a clash.
                    duplicateFound = this.Settings.Any(x => {
                        if (x.AggregateColumnName == this.CurrentAggregationSetting?.AggregateColumnName)
                        {
                            if (x.AggregateColumnGuid != this.AggregationSetting?.AggregateColumnGuid)
                            {
                                return true;
                            }
                        }

                        return false;
                    });
                }
                else
                {
                    // In create mode, any entry with an equal name is a clash.
                    duplicateFound = this.Settings.Any(x => {
                        return x.AggregateColumnName == this.CurrentAggregationSetting?.AggregateColumnName;
                    });
                }

                if (duplicateFound)
                {
                    this.DuplicateWarningMessage = "*Duplicate column name detected.";
                    return;
                }
            }

            // Set to empty rather than null so the IsNullOrEmpty checks in rendering treat it as
            // "no warning".
            this.DuplicateWarningMessage = string.Empty;
        }

        /// <summary>
        /// The new activity is already stored by SelectedItemChanged; this only rebuilds the title,
        /// which re-runs the duplicate check.
        /// </summary>
        private void HandleActivityNameChanged()
        {
            this.GenerateTitle();
        }

        /// <summary>
        /// Resolves the stored column name through the log instead of taking a column from the
        /// dropdown. It only ever sets flags to true and neither fills ActivitySelections nor
        /// regenerates the title.
        /// </summary>
        private void HandleValueColumnChanged(bool excludeActivitySelection = false)
        {
            if (this.CurrentAggregationSetting?.ValueColumnName != null) 
            {
                var valueColumn = this.CaseView?.Log.GetColumn(this.CurrentAggregationSetting.ValueColumnName);

                if (valueColumn != null)
                {
                    this.ValueColumn = valueColumn;
                    if (valueColumn.Source == SourceEnum.Event)
                    {
                        this.ShowActivityInput = true;
                        // For example, Sum on an event column shows both activity controls, while
                        // First, Last and UserList pass true and get only the activity name input.
                        this.ShowActivitySelection = excludeActivitySelection == false;
                    }
                }
            }
        }

        /// <summary>
        /// Called by the column dropdown. It stores the column name, loads the activity selections
        /// that are valid for that column, and shows both activity controls for event-sourced
        /// columns.
        /// </summary>
        private void HandleValueColumnChanged(SuperColumn column) 
        {
            // A null column clears ValueColumn but leaves the stored ValueColumnName in place; the
            // title is still regenerated below.
            this.ValueColumn = column;

            if (column != null)
            {
                this.ValueColumn = column;
                this.CurrentAggregationSetting.ValueColumnName = column.ColumnName;

                if (column != null)
                {
                    var activitySelections = valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow.CalculatorPivotOneRow.GetValidActivitySelections(this.CurrentAggregationSetting.ValueColumnName, this.CaseView);
                    this.ActivitySelections = activitySelections?.ToList();

                    if (column.Source == SourceEnum.Event)
                    {
                        this.ShowActivityInput = true;
                        this.ShowActivitySelection = true;
                    }
                }
            }

            this.GenerateTitle();
        }

        /// <summary>
        /// True only when a value column is stored, resolves in the log, and has Event as its
        /// source.
        /// </summary>
        private bool IsValueColumnEventAttribute()
        {
            if (this.CurrentAggregationSetting?.ValueColumnName != null)
            {
                var valueColumn = this.CaseView?.Log.GetColumn(this.CurrentAggregationSetting.ValueColumnName);

                if (valueColumn != null)
                {
                    if (valueColumn.Source == SourceEnum.Event)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Handler to notify the main Dialog form when the ok/add button is clicked.
        /// </summary>
        private async Task HandleAddNewItem()
        {
            // Applies the same duplicate rule as HandleColumnNameChanged again at save time; "==
            // true" turns a null Settings result into false.
            bool alreadyContains = false;
            if (this.EditMode)
            {
                alreadyContains = this.Settings?.Any(x =>
                {
                    if (x.AggregateColumnName == this.CurrentAggregationSetting?.AggregateColumnName)
                    {
                        if(x.AggregateColumnGuid != this.AggregationSetting?.AggregateColumnGuid)
                        {
                            return true;
                        }
                    }

                    return false;
                }) == true;
            }
            else
            {
                alreadyContains = Settings?.Any(x =>
                {
                    return x.AggregateColumnName == this.CurrentAggregationSetting?.AggregateColumnName;
                }) == true;
            }

            if (!alreadyContains)
            {
                // Rejects a null or empty name, for example after the user clears the input.
                if (string.IsNullOrEmpty(this.CurrentAggregationSetting?.AggregateColumnName))
                {
                    MessageService?.ShowError("A valid column name is required.");
                }
                else
                {
                    if (this.EditMode)
                    {
                        // Normalizes an empty activity to null, so "no activity" always reaches
                        // the callbacks as null.
                        if (string.IsNullOrEmpty(this.CurrentAggregationSetting.ActivityName))
                        {
                            this.CurrentAggregationSetting.ActivityName = null;
                        }
                        // Hands over the edited object. This method does not invoke OnClose
                        // itself.
                        await OnEdit.InvokeAsync(this.CurrentAggregationSetting);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(this.CurrentAggregationSetting.ActivityName))
                        {
                            this.CurrentAggregationSetting.ActivityName = null;
                        }
                        await OnAdd.InvokeAsync(this.CurrentAggregationSetting);
                    }
                }
            }
            else
            {
                MessageService?.ShowError("Duplicate column name detected.");
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so that Blazor's diff can match frames between
        /// renders; the body uses 5–37 and the footer 39–46, so the ranges don't overlap.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "450px");
            // Forwards the dialog's own close request to this component's OnClose.
            builder.AddComponentParameter(2, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await this.OnClose.InvokeAsync()));
            // Fixed to true, so the dialog is visible whenever this component is rendered.
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddAttribute(4, "Body", (RenderFragment)this.BuildBody);
            builder.AddAttribute(38, "Footer", (RenderFragment)this.BuildFooter);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            // Guards the body; it is never null after OnInitialized, but an empty body renders
            // otherwise.
            if (this.CurrentAggregationSetting != null)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-p-4 tw-flex tw-w-full tw-h-full tw-flex-col tw-space-y-2");

                builder.OpenComponent<ValdetorSimpleInputText>(7);
                builder.AddComponentParameter(8, "LabelText", "Column Name");
                // ValueChanged stores the typed text; OnValueChanged then runs the duplicate check
                // against that stored value.
                builder.AddComponentParameter(9, "OnValueChanged", EventCallback.Factory.Create<string>(this, this.HandleColumnNameChanged));
                builder.AddComponentParameter(10, "Value", this.CurrentAggregationSetting.AggregateColumnName);
                builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => this.CurrentAggregationSetting.AggregateColumnName = value));
                builder.CloseComponent();

                if (!string.IsNullOrEmpty(this.DuplicateWarningMessage))
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "tw-p-4 tw-font-Poppins tw-text-red tw-text-xs tw-font-medium");
                    builder.AddContent(14, this.DuplicateWarningMessage);
                    builder.CloseElement();
                }

                // Selection writes the function through SelectedItemChanged, and
                // OnSelectedItemChanged then rebuilds flags, stored fields and the title.
                builder.OpenComponent<ValdetorDropdownEnumSingle<EnumAggregateFunction>>(15);
                builder.AddComponentParameter(16, "LabelText", "Function");
                builder.AddComponentParameter(17, "Items", this.AggregationFuntions);
                builder.AddComponentParameter(18, "OnSelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, this.HandleAggregationFuntionChanged));
                builder.AddComponentParameter(19, "SelectedItem", this.CurrentAggregationSetting.AggregateFunction);
                builder.AddComponentParameter(20, "SelectedItemChanged", EventCallback.Factory.Create<EnumAggregateFunction>(this, value => this.CurrentAggregationSetting.AggregateFunction = value));
                builder.CloseComponent();

                if (this.ShowValueColumnSelector)
                {
                    builder.OpenComponent<ValdetorDropdownAttributesSingle>(21);
                    builder.AddComponentParameter(22, "LabelText", "Value Column Name");
                    // Selected by ValueColumn's name rather than the stored ValueColumnName, so
                    // the two can differ after a null selection.
                    builder.AddComponentParameter(23, "SelectedItemName", this.ValueColumn?.ColumnName);
                    builder.AddComponentParameter(24, "Items", this.ValueColumns);
                    builder.AddComponentParameter(25, "OnSelectedItemChanged", EventCallback.Factory.Create<SuperColumn>(this, (SuperColumn column) => this.HandleValueColumnChanged(column)));
                    builder.CloseComponent();
                }

                if (this.ShowActivityInput)
                {
                    builder.OpenComponent<ValdetorDropdownTextSingle>(26);
                    builder.AddComponentParameter(27, "LabelText", "Activity Name");
                    builder.AddComponentParameter(28, "Items", this.Activities);
                    // Lets the user clear the activity, which the save step then normalizes to
                    // null.
                    builder.AddComponentParameter(29, "AllowNulls", true);
                    builder.AddComponentParameter(30, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, this.HandleActivityNameChanged));
                    builder.AddComponentParameter(31, "SelectedItem", this.CurrentAggregationSetting.ActivityName);
                    builder.AddComponentParameter(32, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value => this.CurrentAggregationSetting.ActivityName = value));
                    builder.CloseComponent();
                }

                if (this.ShowActivitySelection)
                {
                    builder.OpenComponent<ValdetorDropdownEnumSingle<EventSelectionType>>(33);
                    // Items come from ActivitySelections, which stays null until a column is
                    // picked in the column dropdown.
                    builder.AddComponentParameter(34, "Items", this.ActivitySelections);
                    builder.AddComponentParameter(35, "LabelText", "Activity Selection");
                    builder.AddComponentParameter(36, "SelectedItem", this.CurrentAggregationSetting.ActivitySelection);
                    builder.AddComponentParameter(37, "SelectedItemChanged", EventCallback.Factory.Create<EventSelectionType>(this, value => this.CurrentAggregationSetting.ActivitySelection = value));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "tw-w-full tw-px-2 tw-flex tw-items-center tw-justify-end");

            builder.OpenComponent<SuperButton>(41);
            // Mirrors the live duplicate warning; HandleAddNewItem checks again independently when
            // clicked.
            builder.AddComponentParameter(42, "Disabled", !string.IsNullOrEmpty(this.DuplicateWarningMessage));
            builder.AddComponentParameter(43, "ButtonType", ButtonType.Primary);
            builder.AddComponentParameter(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.HandleAddNewItem));
            // The label follows the mode: "Update" when editing, "Create" when adding.
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(content => content.AddContent(46, this.EditMode ? "Update" : "Create")));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
