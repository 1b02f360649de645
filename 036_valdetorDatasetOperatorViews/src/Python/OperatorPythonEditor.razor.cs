/*
 * A Blazor editor for a Python dataset operator, with its markup built by hand in BuildRenderTree.
 * On initialization it sizes the surrounding wrapper, loads or creates the operator, picks a
 * default Python image, derives the column lists from the case view, and puts a copilot panel into
 * the wrapper's left side. The UI has two tabs: Data holds the filter, two column dropdowns and a
 * new-column selector; Python Code holds the code area, an optional details pane and the image
 * input. Every change handler writes into the shared Operator, then SaveOperator pushes the
 * operator and its serialized settings back to the wrapper, usually followed by AutoGenerateTitle.
 * Choosing input columns recomputes which change columns are valid and refreshes the second
 * dropdown through a captured component reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatasetOperatorViews.Generic;
using valdetor.Engine.Enrichment.Operators.Python;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown.Attribute;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Types;

namespace valdetor.DatasetOperatorViews.Python
{
    /// <summary>
    /// A single OperatorPython instance is the source of truth: render code reads from it, and
    /// handlers write into it before SaveOperator publishes it to the wrapper.
    /// </summary>
    public class OperatorPythonEditor : ValdetorDatasetOperatorEditorBase
    {
        /// <summary>
        /// Set in SetDefaultValuesOnInitialized from the wrapper's operator, or to a fresh
        /// OperatorPython when the wrapper holds another type. The render code reads its members
        /// directly.
        /// </summary>
        private OperatorPython Operator { get; set; }
        /// <summary>
        /// Created in OnInitializedAsync and used only by ValidateInputSettings.
        /// </summary>
        private OperatorPythonValidator Validator { get; set; }

        public SuperCaseView CaseView { get; private set; }
        /// <summary>
        /// Items of the "Columns" dropdown, from OperatorPython.GetValidColumns. Stays null when no
        /// case view was given at initialization.
        /// </summary>
        public List<SuperColumn> ValidColumnNames { get; private set; }

        /// <summary>
        /// Depends on the currently selected input columns, so HandleColumnsItemsChanged recomputes
        /// it whenever that selection changes.
        /// </summary>
        public List<SuperColumn> ValidChangeColumns { get; private set; }

        /// <summary>
        /// Local filter bound to SuperFilter. It is replaced, not mutated, when the filter
        /// component reports a change.
        /// </summary>
        public SuperFilterList FilterList { get; private set; }


        /// <summary>
        /// Preselected input column names, limited to those present in ValidColumnNames; kept in
        /// sync by the dropdown's SelectedItemNamesChanged callback.
        /// </summary>
        public string[] SelectedColumnNames { get; private set; }

        public string[] SelectedChangeColumnNames { get; private set; }

        /// <summary>
        /// Captured only from the "Change Columns" dropdown, so Refresh calls on it reach that
        /// dropdown alone. It stays null until the Data tab has rendered.
        /// </summary>
        public ValdetorDropdownAttributesMulti ValdetorDropdownAttributesMultiRef { get; set; }
        /// <summary>
        /// "Data" or "PythonCode"; any other value renders an empty content area.
        /// </summary>
        public string ActiveTab { get; private set; }

        /// <summary>
        /// Toggled together with OperatorDataInfo by ShowPythonDetails.
        /// </summary>
        public bool ShowDetails { get; set; }
        public string OperatorDataInfo { get; private set; }

        /// <summary>
        /// Steps run in order inside one try block, so a failure in any step skips the rest and
        /// goes to RaiseException.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await DatasetOperatorEditorWrapper.SetWidth("85%");
                await DatasetOperatorEditorWrapper.SetHeight("90%");
                Validator = new OperatorPythonValidator();
                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);

                // Initialize new copilot if needed
                await InitializeNewCopilot();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Failures here are only written to the console and never reach RaiseException, so the
        /// editor finishes initializing without a copilot. The awaited Task.CompletedTask only
        /// gives the async method something to await.
        /// </summary>
        private async Task InitializeNewCopilot()
        {
            try
            {
                // The returned fragment is a lambda and is never null, so the null check below
                // only guards against a missing wrapper; the type lookup itself happens later,
                // when the fragment renders.
                var componentInstance = GenerateNewCopilotComponent(DatasetOperatorEditorWrapper?.CaseView);

                // Set the component as the left side content
                if (componentInstance != null && DatasetOperatorEditorWrapper != null)
                {
                    DatasetOperatorEditorWrapper.SetLeftSideContent(componentInstance);
                }

                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to initialize new copilot: {ex.Message}");
            }
        }

        /// <summary>
        /// The panel type is resolved by its assembly-qualified name through reflection, so this
        /// assembly needs no compile-time reference to it. Type.GetType returns null when the type
        /// cannot be found; the fragment then renders nothing and logs a message. Operator is read
        /// when the fragment renders, not when it is created.
        /// </summary>
        private RenderFragment GenerateNewCopilotComponent(SuperCaseView caseView)
        {
            return builder =>
            {
                var copilotType = Type.GetType("valdetor.Studio.Shared.Components.Copilot.EnrichmentCopilotPanel, valdetor.Studio.Shared");
                if (copilotType != null)
                {
                    // Attributes bind to the panel's parameters by string name, so these names
                    // must match its parameter names exactly.
                    builder.OpenComponent(0, copilotType);
                    builder.AddAttribute(1, "CaseView", caseView);
                    builder.AddAttribute(2, "Operator", Operator);
                    builder.AddAttribute(3, "CoPilotSetting", valdetor.Studio.CoPilot.CoPilotSettingsEnum.Level_2);
                    builder.AddAttribute(4, "EnvironmentInfo", DatasetOperatorEditorWrapper.EnvironmentInfo);
                    builder.CloseComponent();
                }
		else
		{
		    Console.WriteLine("Failed to load EnrichmentCopilotPanel type");
		}
            };
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            try
            {
                // A fallback OperatorPython is not handed to the wrapper here; the wrapper only
                // receives it at the first SaveOperator call.
                Operator = DatasetOperatorEditorWrapper.Operator as OperatorPython ?? new OperatorPython();
                ActiveTab = "Data";
                FilterList = new SuperFilterList();
                // The filter is rebuilt from the FilterListSettings text instead of reusing the
                // stored object. If a filter exists but its settings text is null, the
                // ArgumentNullException is caught below, and the image default and column lists
                // are then skipped.
                if (Operator.FilterList != null)
                {
                    var settings = Operator.FilterListSettings ?? throw new ArgumentNullException(nameof(Operator.FilterListSettings));
                    FilterList.LoadSettingsFromText(settings);
                }

                // A default is chosen only when no image is stored: local Python first, then the
                // Docker image name, otherwise the text "Python not configured" is stored and
                // later shown in the Python Image input.
                if (string.IsNullOrWhiteSpace(Operator.DockerImage))
                {
                    if (CyraNexStaticInfo.IsLocalPythonAvailable)
                    {
                        Operator.DockerImage = "LOCAL";
                    }
                    else if (CyraNexStaticInfo.IsDockerAvailable)
                    {
                        Operator.DockerImage = "valdetor_windows_python3_11:V01";
                    }
                    else
                    {
                        Operator.DockerImage = "Python not configured";
                    }
                }

                // With no case view, CaseView and both column lists stay unset and the dropdowns
                // receive null Items.
                if (caseView != null)
                {
                    CaseView = caseView;
                    ValidColumnNames = OperatorPython.GetValidColumns(caseView)?.ToList();
                    // Valid change columns are derived from the operator's current input
                    // selection, so they match what HandleColumnsItemsChanged would compute.
                    ValidChangeColumns = OperatorPython.GetValidChangedColumns(caseView, Operator.SelectedColumnList.ToArray()).ToList();

                    if (Operator.SelectedColumnList?.Any() == true)
                    {
                        // Stored names are kept only if still valid. Example: stored ["A","X"]
                        // with valid columns A and B gives ["A"]. A null ColumnName is compared as
                        // "".
                        SelectedColumnNames = ValidColumnNames?.Where(x => Operator.SelectedColumnList.Contains(x.ColumnName ?? "")).Select(x => x.ColumnName ?? "").ToArray();
                    }

                    if (Operator.ChangedColumnList?.Any() == true)
                    {
                        SelectedChangeColumnNames = ValidChangeColumns?.Where(x => Operator.ChangedColumnList.Contains(x.ColumnName ?? "")).Select(x => x.ColumnName ?? "").ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// A null selection means the dropdown was cleared and becomes an empty list. The valid
        /// change columns are then recomputed against the new selection; Operator.ChangedColumnList
        /// itself is left as is.
        /// </summary>
        private async Task HandleColumnsItemsChanged(SuperColumn[] values)
        {
            try
            {
                if (Operator != null)
                {
                    if (values == null)
                    {
                        Operator.SelectedColumnList = new List<string>();
                    }
                    else
                    {
                        Operator.SelectedColumnList = values.Select(x => x.ColumnName ?? "").ToList();
                    }

                    // Update valid change columns when selected columns change
                    if (DatasetOperatorEditorWrapper.CaseView != null)
                    {
                        var validChangedCols = OperatorPython.GetValidChangedColumns(
                            DatasetOperatorEditorWrapper.CaseView,
                            Operator.SelectedColumnList.ToArray());
                        ValidChangeColumns = validChangedCols.ToList();

                        // Refresh the change columns dropdown
                        if (ValdetorDropdownAttributesMultiRef != null)
                        {
                            // Refresh runs only if the change-columns dropdown has already been
                            // captured, which happens once the Data tab has rendered.
                            await ValdetorDropdownAttributesMultiRef.Refresh();
                        }
                    }
                    else
                    {
                        // Without a case view, no change column is valid.
                        ValidChangeColumns = new List<SuperColumn>();
                    }

                    // Saving comes before AutoGenerateTitle, so the wrapper already holds the
                    // updated operator and settings when the title is generated.
                    SaveOperator();
                    await AutoGenerateTitle();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The new filter replaces both the local copy and the operator's filter before saving.
        /// Operator is not null-checked here, unlike the column handlers.
        /// </summary>
        private async Task HandleOnFilterListChanged(SuperFilterList filterList)
        {
            try
            {
                FilterList = filterList;
                Operator.FilterList = FilterList;
                SaveOperator();
                await AutoGenerateTitle();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Mirrors HandleColumnsItemsChanged for the change columns, but nothing depends on this
        /// selection, so no other list is recomputed.
        /// </summary>
        private async Task HandleChangeColumnsItemsChanged(SuperColumn[] values)
        {
            try
            {
                if (Operator != null)
                {
                    if (values == null)
                    {
                        Operator.ChangedColumnList = new List<string>();
                    }
                    else
                    {
                        Operator.ChangedColumnList = values.Select(x => x.ColumnName ?? "").ToList();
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

        /// <summary>
        /// A new message list on each call keeps earlier messages from piling up. NotifyParent
        /// receives true only when the validator reported no errors.
        /// </summary>
        public override void ValidateInputSettings()
        {
            try
            {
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

        /// <summary>
        /// Receives the submitted list from NewColumnSelector. Unlike the other handlers it has no
        /// try/catch, so exceptions leave this method.
        /// </summary>
        private async Task HandleColumnListChange(List<EnricmentColumnInfo> columnInfos)
        {
            if (Operator != null)
            {
                Operator.NewColumnList = columnInfos;
                SaveOperator();
                await AutoGenerateTitle();
            }
        }

        /// <summary>
        /// Publishes the same operator instance together with its serialized text. Settings becomes
        /// null when Operator is null.
        /// </summary>
        private void SaveOperator()
        {
            DatasetOperatorEditorWrapper.Operator = Operator;
            DatasetOperatorEditorWrapper.Settings = Operator?.SaveSettingsToString();
        }

        /// <summary>
        /// Only the field changes; the re-render comes from the click EventCallback, which was
        /// created with this component as its receiver.
        /// </summary>
        private async Task ToggleTabs(string tab)
        {
            ActiveTab = tab;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Example: with ActiveTab "Data", the Data header gets the active classes and the Python
        /// Code header the normal ones. A blank ActiveTab leaves both headers normal.
        /// </summary>
        private string GetActiveClass(string tab)
        {
            string activeClasses = "tw-bg-secondary tw-text-white";
            string normalClasses = "tw-bg-containerwrapper-alternate tw-shadow-inner hover:tw-bg-containerwrapper hover:text-secondary tw-text-bodytext";

            return string.IsNullOrWhiteSpace(ActiveTab) == false && ActiveTab == tab
                ? activeClasses
                : normalClasses;
        }

        private async Task DownloadPackage()
        {
            if (Operator != null)
            {
                Operator.SaveSettingsToString();
            }
        }

        /// <summary>
        /// Toggles the details pane. Hiding clears the text. Showing computes it from CaseView, the
        /// selected input columns and the new columns, and does nothing when Operator is null.
        /// </summary>
        private void ShowPythonDetails()
        {
            if (ShowDetails)
            {
                ShowDetails = false;
                OperatorDataInfo = string.Empty;
                StateHasChanged();
            }
            else
            {
                if (Operator != null)
                {
                    OperatorDataInfo = OperatorPython.GetDataInfo(CaseView, Operator.SelectedColumnList.ToArray(), Operator.NewColumnList);
                    ShowDetails = true;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position, and Blazor uses them
        /// to diff renders. Each tab branch uses its own range, so switching tabs replaces the
        /// subtree. New calls need numbers unused elsewhere in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden tw-border  tw-border-t-0 tw-space-y-3 tw-rounded-lg");

            // Tab header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-w-full tw-bg-background");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-font-Poppins tw-text-xs tw-font-bold tw-space-x-3");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-px-4 tw-py-2 tw-rounded-t-lg tw-flex-1 tw-flex tw-items-center tw-justify-center tw-cursor-pointer " + GetActiveClass("Data"));
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTabs("Data")));
            builder.AddMarkupContent(9, "<div class=\"tw-grow tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-center\"><div>\r\n                        Data\r\n                    </div></div>");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-px-4 tw-py-2 tw-rounded-t-lg tw-flex-1 tw-flex tw-items-center tw-justify-center tw-cursor-pointer " + GetActiveClass("PythonCode"));
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTabs("PythonCode")));
            builder.AddMarkupContent(14, "<div class=\"tw-grow tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-center\"><div>\r\n                        Python Code\r\n                    </div></div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Tab content
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-flex-1 tw-h-full tw-overflow-y-auto tw-p-3");
            // Only the active tab's content is built, so components in the other tab are disposed
            // and rebuilt when the user switches.
            switch (ActiveTab)
            {
                case "Data":
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-3");

                    builder.OpenComponent<SuperFilter>(20);
                    builder.AddComponentParameter(21, "Filters", FilterList);
                    builder.AddComponentParameter(22, "CaseView", DatasetOperatorEditorWrapper.CaseView);
                    // Filter edits flow to HandleOnFilterListChanged, which replaces FilterList
                    // and saves.
                    builder.AddComponentParameter(23, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
                    builder.CloseComponent();

                    builder.OpenComponent<ValdetorDropdownAttributesMulti>(25);
                    builder.AddComponentParameter(26, "LabelText", "Columns");
                    builder.AddComponentParameter(27, "Items", ValidColumnNames);
                    builder.AddComponentParameter(28, "OnSelectedItemsChanged", EventCallback.Factory.Create<SuperColumn[]>(this, HandleColumnsItemsChanged));
                    builder.AddComponentParameter(29, "SelectedItemNames", SelectedColumnNames);
                    // Only the local selected names are updated here; the operator is updated
                    // separately through OnSelectedItemsChanged.
                    builder.AddComponentParameter(30, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, value => SelectedColumnNames = value));
                    builder.CloseComponent();

                    builder.OpenComponent<ValdetorDropdownAttributesMulti>(33);
                    builder.AddComponentParameter(34, "LabelText", "Change Columns");
                    builder.AddComponentParameter(35, "Items", ValidChangeColumns);
                    builder.AddComponentParameter(36, "OnSelectedItemsChanged", EventCallback.Factory.Create<SuperColumn[]>(this, HandleChangeColumnsItemsChanged));
                    builder.AddComponentParameter(37, "SelectedItemNames", SelectedChangeColumnNames);
                    builder.AddComponentParameter(38, "SelectedItemNamesChanged", EventCallback.Factory.Create<string[]>(this, value => SelectedChangeColumnNames = value));
                    // The captured reference lets HandleColumnsItemsChanged refresh this dropdown
                    // after its Items list is replaced.
                    builder.AddComponentReferenceCapture(39, value => ValdetorDropdownAttributesMultiRef = (ValdetorDropdownAttributesMulti)value);
                    builder.CloseComponent();

                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "tw-w-full tw-h-80 tw-flex tw-flex-col tw-space-y-2");
                    builder.OpenComponent<NewColumnSelector>(42);
                    builder.AddComponentParameter(43, "CaseView", DatasetOperatorEditorWrapper.CaseView);
                    builder.AddComponentParameter(44, "OnSubmit", EventCallback.Factory.Create<List<EnricmentColumnInfo>>(this, HandleColumnListChange));
                    // The selector is fed straight from the operator, so a submit that goes
                    // through HandleColumnListChange is shown on the next render.
                    builder.AddComponentParameter(45, "NewColumnList", Operator.NewColumnList);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    break;

                case "PythonCode":
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-3");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "tw-h-96 tw-w-full tw-flex tw-space-x-2");

                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "tw-grow");
                    builder.OpenComponent<ValdetorSimpleInputTextArea>(52);
                    builder.AddComponentParameter(53, "FullHeight", true);
                    builder.AddComponentParameter(54, "LabelText", "Python Code");
                    // The text area reports through two callbacks: ValueChanged writes the code
                    // into the operator, and OnValueChanged calls SaveOperator, which ignores its
                    // argument and serializes the whole operator.
                    builder.AddComponentParameter(55, "OnValueChanged", EventCallback.Factory.Create<string>(this, () => SaveOperator()));
                    builder.AddComponentParameter(56, "Value", Operator.PythonCode);
                    builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Operator.PythonCode = value));
                    // The label gets a clickable link that calls ShowPythonDetails; its text
                    // follows ShowDetails, so it reads "Hide" while the pane is open.
                    RenderFragment additionalLabelContent = labelBuilder =>
                    {
                        labelBuilder.OpenElement(59, "div");
                        labelBuilder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPythonDetails));
                        labelBuilder.AddAttribute(61, "class", "tw-flex tw-space-x-2 tw-items-center tw-text-sm tw-text-secondary tw-font-medium tw-cursor-pointer hover:tw-text-primary");
                        labelBuilder.AddMarkupContent(62, "<svg class=\"tw-w-3 tw-h-3 tw-fill-current\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m15.985 17.031c-1.479 1.238-3.384 1.985-5.461 1.985-4.697 0-8.509-3.812-8.509-8.508s3.812-8.508 8.509-8.508c4.695 0 8.508 3.812 8.508 8.508 0 2.078-.747 3.984-1.985 5.461l4.749 4.750c.146.146.219.338.219.531 0 .587-.537.75-.75.75-.192 0-.384-.073-.531-.22zm-5.461-13.53c-3.868 0-7.007 3.14-7.007 7.007s3.139 7.007 7.007 7.007c3.866 0 7.007-3.14 7.007-7.007s-3.141-7.007-7.007-7.007zm.741 8.499h-4.5c-.414 0-.75.336-.75.75s.336.75.75.75h4.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm3-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm0-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75z\" fill-rule=\"nonzero\"></path></svg>");
                        if (ShowDetails)
                        {
                            labelBuilder.AddMarkupContent(63, "<div>Hide Input Data</div>");
                        }
                        else
                        {
                            labelBuilder.AddMarkupContent(64, "<div>Show Input Data</div>");
                        }
                        labelBuilder.CloseElement();
                    };
                    builder.AddAttribute(58, "AdditionalLabelContent", additionalLabelContent);
                    builder.CloseComponent();
                    builder.CloseElement();

                    // The details pane is read-only; its ValueChanged only updates the local text
                    // and never touches the operator.
                    if (ShowDetails)
                    {
                        builder.OpenElement(65, "div");
                        builder.AddAttribute(66, "class", "tw-w-1/3");
                        builder.OpenComponent<ValdetorSimpleInputTextArea>(67);
                        builder.AddComponentParameter(68, "FullHeight", true);
                        builder.AddComponentParameter(69, "disabled", true);
                        builder.AddComponentParameter(70, "LabelText", "Details");
                        builder.AddComponentParameter(71, "Value", OperatorDataInfo);
                        builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OperatorDataInfo = value));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }

                    builder.CloseElement();

                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "tw-pt-3 tw-w-full");
                    builder.OpenComponent<ValdetorSimpleInputText>(76);
                    builder.AddComponentParameter(77, "LabelText", "Python Image");
                    builder.AddComponentParameter(78, "OnValueChanged", EventCallback.Factory.Create<string>(this, () => SaveOperator()));
                    // Uses the same two-callback pattern as the code area: ValueChanged stores the
                    // image name and OnValueChanged saves.
                    builder.AddComponentParameter(79, "Value", Operator.DockerImage);
                    builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Operator.DockerImage = value));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                    break;
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
