/*
 * Edits a dashboard block that draws its data from a case view selector under a calculator block.
 * SetDefaultValues, run from OnInitialized, builds a fresh selector when adding, or takes the
 * selector's parameters, panel type and size from the existing block when editing, then reads the
 * stored variants, label display type and event attribute back into properties. GetOutput runs the
 * selector against ParentBlock and picks a default panel type from the panels valid for that
 * output. The form binds Title and Description, a label display type dropdown and, for any type
 * other than None, a dropdown of time span event columns. ValidateInputSettings calls
 * NotifyParent, which writes the three settings into the selector's Parameters and hands a new
 * DashboardBlock to EditorWrapper, or passes the validation errors on.
 */
#pragma warning disable 1591

namespace valdetor.MiscellaneousViews.Dashboard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using valdetor.BlockViews;
    using valdetor.BlockViews.CommonViews.Process;
    using Engine.Blocks;
    using Engine.Blocks.Selectors;
    using Engine.FilterAndCalculator.Calculators.Variants;
    using Engine.Model.Super;
    public partial class ProcessMapDashboardBlockEditor : ValdetorEditorBase
    {
        [Inject]
        private ILogger<ProcessMapDashboardBlockEditor> Log { get; set; }

        /// <summary>
        /// Holds the Parameters dictionary that InitParameters reads and NotifyParent writes;
        /// SetDefaultValues replaces it with a new instance each time it runs.
        /// </summary>
        public SelectorCaseView CaseViewSelector { get; set; }

        /// <summary>
        /// Filled by GetValidPanelTypes; if the factory result is not a DashboardPanelBase array
        /// the cast yields null, the Length check throws, and the error is logged and shown.
        /// </summary>
        public DashboardPanelBase[] DashboardPanelTypes { get; set; }

        /// <summary>
        /// Result of running CaseViewSelector against ParentBlock in GetOutput; its OutputValue
        /// decides which panel types are offered.
        /// </summary>
        public SelectorOutput OutputValue { get; set; }

        public CalculatorBlock ParentBlock { get; set; }

        public DashboardBlock Block { get; set; }

        private string Title { get; set; }

        private string Description { get; set; }

        /// <summary>
        /// Holds an ELabelDisplayType name as text; SetTimespanColumns parses it and does nothing
        /// when it fails to parse, as when it is still null.
        /// </summary>
        public string DisplayLabelType { get; set; }

        /// <summary>
        /// Read from the TopVariants parameter in InitParameters and written back under the same
        /// key by NotifyParent.
        /// </summary>
        public string[] SelectedVariants { get; set; }

        public CalculatorVariantsOutput VariantsOutput { get; private set; }

        /// <summary>
        /// Time span columns offered in the event attribute dropdown, each time with an added
        /// Default entry whose column name is empty.
        /// </summary>
        private List<SuperColumn> TimespanEventColumns { get; set; }

        /// <summary>
        /// Set by SetTimespanColumns: true for a parsed type other than None, false for None, and
        /// left unchanged when parsing fails.
        /// </summary>
        private bool ShowEventDropdown { get; set; }

        /// <summary>
        /// Column name of the chosen time span column; an empty string stands for the Default
        /// entry.
        /// </summary>
        public string EventAttribute { get; private set; }
        protected override void OnInitialized()
        {
            try
            {
                this.SetDefaultValues(this.EditorWrapper.CaseView);
            }
            catch (Exception exception)
            {
                // Logs with the component type and current method name, then shows the error to
                // the user; the other handlers follow the same pattern.
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }

        public override System.Threading.Tasks.Task AutoGenerateTitle()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return null;
        }

        protected override void NotifyParent(bool success)
        {
            try
            {
                // Each of the three settings goes under a fixed key, overwriting an existing entry
                // or adding a new one, because Dictionary.Add throws on a duplicate key.
                if (success)
                {
                    if (this.CaseViewSelector.Parameters.ContainsKey("TopVariants"))
                    {
                        this.CaseViewSelector.Parameters["TopVariants"] = this.SelectedVariants;
                    }
                    else
                    {
                        this.CaseViewSelector.Parameters.Add("TopVariants", this.SelectedVariants);
                    }

                    if (this.CaseViewSelector.Parameters.ContainsKey("LabelDisplayType"))
                    {
                        this.CaseViewSelector.Parameters["LabelDisplayType"] = this.DisplayLabelType;
                    }
                    else
                    {
                        this.CaseViewSelector.Parameters.Add("LabelDisplayType", this.DisplayLabelType);
                    }

                    if (this.CaseViewSelector.Parameters.ContainsKey("EventAttribute"))
                    {
                        this.CaseViewSelector.Parameters["EventAttribute"] = this.EventAttribute;
                    }
                    else
                    {
                        this.CaseViewSelector.Parameters.Add("EventAttribute", this.EventAttribute);
                    }
                    // A new block is built each time, in Edit mode as well; only ParentBlock and
                    // the selector carry over, while title and description travel through
                    // EditorWrapper.
                    var block = new DashboardBlock();
                    block.ParentBlock = this.ParentBlock;
                    block.DataSelector = this.CaseViewSelector;
                    this.EditorWrapper.Title = this.Title;
                    this.EditorWrapper.Description = this.Description;
                    this.EditorWrapper.SetValidBlock(block);
                }
                else
                {
                    // On failure the collected messages go to EditorWrapper and no block is set.
                    EditorWrapper.AggregateValidationErrors(this.ValidationErrorMessages);
                }
            }
            catch (Exception exception)
            {
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }

        private void HandleVariantSelected(ChangeEventArgs args)
        {
            var val = args.Value.ToString();
        }

        protected override void SetDefaultValues(SuperCaseView caseView)
        {
            // Resets state before either branch; Add mode replaces the selector again with one
            // holding an empty Parameters dictionary, while Edit mode keeps this instance and
            // assigns the existing parameters to it.
            this.ValidationErrorMessages = new List<string>();
            this.CaseViewSelector = new SelectorCaseView();
            this.OutputValue = new SelectorOutput();

            switch (this.EditorWrapper.SettingsViewState)
            {
                case ESettingsViewState.Add:
                    this.ParentBlock = this.EditorWrapper.ParentBlock as CalculatorBlock;
                    this.CaseViewSelector = new SelectorCaseView
                    {
                        Parameters = new Dictionary<string, object>()
                    };
                    this.OutputValue = new SelectorOutput();
                    break;
                case ESettingsViewState.Edit:
                    this.Block = this.EditorWrapper.ExistingBlock as DashboardBlock;

                    // Edit mode needs ExistingBlock set with a SelectorCaseView data selector; an
                    // exception thrown here is caught and shown by OnInitialized.
                    this.ParentBlock = this.EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;
                    var selected = this.Block.DataSelector as SelectorCaseView;
                    this.CaseViewSelector.Parameters = selected.Parameters;
                    this.CaseViewSelector.DefaultPanelType = selected.DefaultPanelType;
                    this.CaseViewSelector.DefaultPanelSize = selected.DefaultPanelSize;
                    this.Title = this.Block.Title;
                    this.Description = this.Block.Description;
                    // InitParameters must run before SetTimespanColumns, so the stored
                    // EventAttribute is passed in and kept instead of being replaced by the first
                    // sorted column.
                    this.InitParameters();
                    this.SetTimespanColumns(this.EventAttribute);
                    break;
            }
            // Runs in both modes, so in Add mode the selection uses the parent block with empty
            // parameters.
            this.GetOutput();
        }

        public void InitParameters()
        {
            if (CaseViewSelector.Parameters != null)
            {
                // Stored variants may be a string array or any other object whose ToString gives a
                // JSON array; for the text ["A","B"] Newtonsoft yields a two-element array.
                if (this.CaseViewSelector.Parameters.ContainsKey("TopVariants"))
                {
                    var variantValues = this.CaseViewSelector.Parameters.GetValueOrDefault("TopVariants");
                    if (variantValues != null)
                    {
                        // An exact type check: only a string[] itself takes the direct path, and
                        // every other type goes through JSON parsing.
                        if (variantValues.GetType() == typeof(string[]))
                        {
                            this.SelectedVariants = variantValues as string[];
                        }
                        else
                        {
                            this.SelectedVariants = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(variantValues.ToString());
                        }
                    }
                }

                // A missing key or a null value leaves the property as it was.
                if (this.CaseViewSelector.Parameters.ContainsKey("LabelDisplayType"))
                {
                    var val = this.CaseViewSelector.Parameters.GetValueOrDefault("LabelDisplayType");
                    if (val != null)
                    {
                        this.DisplayLabelType = val.ToString();
                    }
                }

                if (this.CaseViewSelector.Parameters.ContainsKey("EventAttribute"))
                {
                    var val = this.CaseViewSelector.Parameters.GetValueOrDefault("EventAttribute");
                    if (val != null)
                    {
                        this.EventAttribute = val.ToString();
                    }
                }
            }
        }

        public void GetOutput()
        {
            try
            {
                // If Select throws, GetValidPanelTypes is skipped and the previous panel types
                // stay in place.
                this.OutputValue = this.CaseViewSelector.Select(this.ParentBlock);
                GetValidPanelTypes();
            }
            catch (Exception exception)
            {
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }

        private void GetValidPanelTypes()
        {
            try
            {
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(this.OutputValue.OutputValue) as DashboardPanelBase[];
                // With no valid panels, DefaultPanelType is left untouched.
                if (DashboardPanelTypes.Length != 0)
                {
                    // An existing choice, such as the one taken from the block in Edit mode, is
                    // kept; only an empty one takes the class name of the first valid panel.
                    if (string.IsNullOrEmpty(this.CaseViewSelector.DefaultPanelType))
                    {
                        this.CaseViewSelector.DefaultPanelType = DashboardPanelTypes.FirstOrDefault()?.GetType().Name;
                    }
                }
            }
            catch (Exception exception)
            {
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }
        public override void ValidateInputSettings()
        {
            // Clearing first stops messages from earlier attempts piling up.
            this.ValidationErrorMessages.Clear();

            // The only rule checked is a non-null CaseViewSelector; any message routes
            // NotifyParent to its failure branch.
            if (this.CaseViewSelector == null)
            {
                ValidationErrorMessages.Add("Valid data is required");
            }

            if (!ValidationErrorMessages.Any())
            {
                this.NotifyParent(success: true);
            }
            else
            {
                this.NotifyParent(success: false);
            }
        }

        private void HandleOnDisplayTypeChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    // The event attribute is cleared first, so SetTimespanColumns gets no current
                    // value and picks the first sorted column, which is the empty-named Default
                    // entry ahead of any named column.
                    this.DisplayLabelType = $"{args.Value}";
                    this.EventAttribute = string.Empty;
                    this.SetTimespanColumns();
                }
            }
            catch (Exception exception)
            {
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }

        private void HandleOnEventAttributeChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    this.EventAttribute = $"{args.Value}";
                }
            }
            catch (Exception exception)
            {
                this.Log.LogError(exception, $"{this.GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
                this.MessageService.ShowError(exception);
            }
        }

        private void SetTimespanColumns(string currentEventAttribute = null)
        {
            // A display type that fails to parse, such as null before any choice, returns without
            // touching the column list or ShowEventDropdown.
            if (Enum.TryParse<ELabelDisplayType>(this.DisplayLabelType, out var value))
            {
                if (value != ELabelDisplayType.None)
                {
                    var eventTable = this.EditorWrapper.CaseView.Log.EventTable;
                    // Keeps only visible time span columns of the case view's event table; a null
                    // ColumnList leaves the list null, which the next check handles.
                    this.TimespanEventColumns = eventTable.ColumnList?.Where(p => p.DataType == Engine.Model.TypeEnum.TimeSpan && !p.Hidden).ToList();

                    // Both branches add the same Default entry with an empty column name; this one
                    // also creates the list when no columns matched.
                    if (this.TimespanEventColumns == null || this.TimespanEventColumns.Count == 0)
                    {
                        this.TimespanEventColumns = new List<SuperColumn>();
                        this.TimespanEventColumns.Add(new SuperColumn(string.Empty, Engine.Model.TypeEnum.TimeSpan, eventTable) { DisplayName = "Default" });
                    }
                    else
                    {
                        this.TimespanEventColumns.Add(new SuperColumn(string.Empty, Engine.Model.TypeEnum.TimeSpan, eventTable) { DisplayName = "Default" });
                    }

                    // Sorting by ColumnName puts Default, with its empty name, ahead of named
                    // columns; columns "Wait" and "Duration" become Default, Duration, Wait.
                    this.TimespanEventColumns = this.TimespanEventColumns.OrderBy(p => p.ColumnName).ToList();

                    // A stored attribute wins even if it names no listed column; otherwise the
                    // first sorted entry is picked.
                    if (!string.IsNullOrEmpty(currentEventAttribute))
                    {
                        this.EventAttribute = currentEventAttribute;
                    }
                    else if (this.TimespanEventColumns != null && this.TimespanEventColumns.Any())
                    {
                        this.EventAttribute = this.TimespanEventColumns.FirstOrDefault()?.ColumnName;
                    }

                    this.ShowEventDropdown = true;
                }
                else
                {
                    this.ShowEventDropdown = false;
                }
            }
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");
            // Title and Description inputs appear only when a parent calculator block was found.
            if (this.ParentBlock != null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "form-group tw-w-full");
                __builder.AddMarkupContent(4, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"templateTitle\">Title</label>\r\n            ");
                __builder.OpenElement(5, "input");
                __builder.AddAttribute(6, "id", "templateTitle");
                __builder.AddAttribute(7, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(8, "type", "text");
                __builder.AddAttribute(9, "placeholder", "Enter Text Here");
                __builder.AddAttribute(10, "value", BindConverter.FormatValue(Title));
                // CreateBinder writes the input text back into Title on each change event, and
                // SetUpdatesAttributeName keeps the rendered value in step with it.
                __builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, __value => Title = __value, Title));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\r\n        ");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "tw-mb-6");
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", "tw-flex tw-h-5/6");
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "tw-w-full");
                __builder.AddMarkupContent(19, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm\" for=\"templateDescription\">Description</label>\r\n                    ");
                __builder.OpenElement(20, "textarea");
                __builder.AddAttribute(21, "type", "text");
                __builder.AddAttribute(22, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(23, "id", "templateDescription");
                __builder.AddAttribute(24, "placeholder", "Enter Template Description");
                __builder.AddAttribute(25, "rows", "6");
                __builder.AddAttribute(26, "value", BindConverter.FormatValue(Description));
                __builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, __value => Description = __value, Description));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "form-group tw-w-full");
            __builder.AddMarkupContent(30, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"panelTypes\">Initial Label Display Type</label>\r\n        ");
            __builder.OpenElement(31, "select");
            __builder.AddAttribute(32, "id", "labelTypes");
            // The select shows DisplayLabelType, but its change goes through
            // HandleOnDisplayTypeChanged, which also rebuilds the event columns.
            __builder.AddAttribute(33, "value", this.DisplayLabelType);
            __builder.AddAttribute(34, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            __builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.HandleOnDisplayTypeChanged));
            // One option per ELabelDisplayType name, with the name as both value and text, which
            // is the form Enum.TryParse reads back.
            foreach (var displayLabelType in Enum.GetNames(typeof(ELabelDisplayType)))
            {
                __builder.OpenElement(36, "option");
                __builder.AddAttribute(37, "value", displayLabelType);
                __builder.AddContent(38, displayLabelType);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
            // Shown only after SetTimespanColumns has seen a type other than None.
            if (this.ShowEventDropdown)

            {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "form-group tw-w-full");
                __builder.AddMarkupContent(41, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"panelTypes\">Event Attribute</label>\r\n            ");
                __builder.OpenElement(42, "select");
                __builder.AddAttribute(43, "id", "labelTypes");
                __builder.AddAttribute(44, "value", this.EventAttribute);
                __builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, this.HandleOnEventAttributeChanged));
                __builder.AddAttribute(46, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                if (this.TimespanEventColumns != null)
                {
                    foreach (var timespanEventColumns in this.TimespanEventColumns)
                    {
                        __builder.OpenElement(47, "option");
                        // The option value is the column name, so choosing Default stores an empty
                        // string in EventAttribute.
                        __builder.AddAttribute(48, "value", timespanEventColumns.ColumnName);
                        __builder.AddContent(49, timespanEventColumns.DisplayName);
                        __builder.CloseElement();
                    }
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
