/*
 * Provides a Blazor dialog for editing an existing dashboard panel, built in code through
 * BuildRenderTree rather than markup. On initialization it copies the input panel's title,
 * description and ExtraOptions values into the component's own properties. It then resolves the
 * panel's source dashboard block and calculator block, and from that block's selected output it
 * derives which panel types and number formats can be offered. The user edits those properties
 * through the rendered inputs. On Update, every panel in the project that reads the same input
 * block is rebuilt as a fresh instance of the chosen type, saved through DashboardPanelIO and
 * swapped into its dashboard, and the list of replaced panels is passed to OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Project;
using valdetor.Engine.Blocks;
using valdetor.Services;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Dashboard.Panels.Note;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.Calculator;
using valdetor.Studio.Dashboard.Panels.ColumnChart;
using valdetor.Studio.Dashboard.Panels.NoData;
using valdetor.Studio.Dashboard.Panels.ProcessMap;
using valdetor.Super.Components.Dialog;
using valdetor.Studio.Shared.Services;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.SolutionIO;
using valdetor.Shared.Helpers;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
    public class UpdateDashboardPanelDialogComponent: ComponentBase
    {
        /// <summary>
        /// Tailwind classes shared by the panel type, format and regression type select elements so
        /// the three drop-downs look alike.
        /// </summary>
        private const string SelectCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// Inline SVG icon written as raw markup next to the "reset all colors" label in the edit
        /// body.
        /// </summary>
        private const string ResetIconMarkup = "<svg class=\"tw-h-3 tw-w-3 tw-fill-current tw-cursor-pointer \" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><title>Reset</title><path d=\"m3.508 6.726c1.765-2.836 4.911-4.726 8.495-4.726 5.518 0 9.997 4.48 9.997 9.997 0 5.519-4.479 9.999-9.997 9.999-5.245 0-9.553-4.048-9.966-9.188-.024-.302.189-.811.749-.811.391 0 .715.3.747.69.351 4.369 4.012 7.809 8.47 7.809 4.69 0 8.497-3.808 8.497-8.499 0-4.689-3.807-8.497-8.497-8.497-3.037 0-5.704 1.597-7.206 3.995l1.991.005c.414 0 .75.336.75.75s-.336.75-.75.75h-4.033c-.414 0-.75-.336-.75-.75v-4.049c0-.414.336-.75.75-.75s.75.335.75.75z\" fill-rule=\"nonzero\"></path></svg>";

        /// <summary>
        /// Cascaded application state, used to reach the current project, user identity and tenant
        /// id; the lookups here assume a current project exists.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject] public required ILogger<UpdateDashboardPanelDialogComponent> Log { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Panel being edited; when it is null, OnInitialized skips all setup and the body shows
        /// only the generic fields with empty values.
        /// </summary>
        [Parameter]
        public DashboardPanelBase? InputPanel { get; set; }

        /// <summary>
        /// Receives the panels that were saved and replaced in their dashboards; it is invoked even
        /// when that list is empty.
        /// </summary>
        [Parameter]
        public EventCallback<List<DashboardPanelBase>> OnUpdate { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public bool IsDialogVisible { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public EventCallback<bool> IsDialogVisibleChanged { get; set; }

        /// <summary>
        /// Accepted from the parent but not read by any code in this component.
        /// </summary>
        [Parameter]
        public IReadOnlyDictionary<Guid, string> CurrentDashboardPanelNames { get; set; }

        [Parameter]
        public EventCallback OnDialogClose { get; set; }

        private string Title { get; set; }
        /// <summary>
        /// Persistence helper created in OnInitialized from the database service; UpdatePanel
        /// throws if it was never created.
        /// </summary>
        private DashboardPanelIO DashboardPanelIO { get; set; }
        /// <summary>
        /// Drives the second, rename-confirmation dialog rendered after the main dialog in
        /// BuildRenderTree.
        /// </summary>
        private bool WarningVisible { get; set; }
        private string Description { get; set; }

        /// <summary>
        /// Literal label for the description text area, used as is rather than looked up through
        /// the localizer.
        /// </summary>
        public string DescriptionTitle { get; private set; } = "Description";
        /// <summary>
        /// Notebook dashboard block whose BlockId equals the panel's InputBlockId; supplies the
        /// data selector for the preview value.
        /// </summary>
        public DashboardBlock? PanelDashboardBlock { get; private set; }
        /// <summary>
        /// Block the dashboard block reads from; set only when that parent is a CalculatorBlock,
        /// otherwise null, which hides the type and format selectors.
        /// </summary>
        public CalculatorBlock? ParentBlock { get; private set; }
        /// <summary>
        /// Raw output value picked from ParentBlock by the selector, kept dynamic so its runtime
        /// type can drive format and panel type choices.
        /// </summary>
        public dynamic? SelectedOutput { get; private set; }
        public DashboardPanelBase[]? DashboardPanelTypes { get; private set; }
        public Dictionary<string, string>? PreviewFormats { get; private set; }
        /// <summary>
        /// Runtime type name of the panel class to create on save, matching the option values of
        /// the panel type select.
        /// </summary>
        public string? PanelType { get; set; }
        public string? Format { get; set; }
        public string? BackgroundColor { get; set; }
        public string? TextColor { get; set; }
        public bool ShowNotesOptions { get; private set; }
        public DashboardNoteOptions? NoteOptions { get; set; }
        /// <summary>
        /// Regression line choices offered in the select; only populated for the bar chart panel
        /// types.
        /// </summary>
        public List<string>? RegessionTypes { get; private set; }
        public bool EnableRegressionOptions { get; private set; }
        public bool ChartLineEnabled { get; set; }
        public string? ChartLineType { get; set; }
        /// <summary>
        /// Loaded from ExtraOptions and written back unchanged on save when ShowChartColor is set;
        /// no input in this dialog edits it.
        /// </summary>
        public string? ChartColor { get; private set; }
        public bool ShowChartColor { get; private set; }
        public string? DefaultNodeColor { get; private set; }
        public string? DefaultLinkColor { get; private set; }
        public bool ShowProcessMapColor { get; private set; }
        public string? DefaultNodeTextColor { get; private set; }
        public string? DefaultLinkTextColor { get; private set; }
        public bool DisableTitle { get; set; }
        /// <summary>
        /// Set after the first render; until then the edit body renders only its outer wrapper div.
        /// </summary>
        public bool Ready { get; private set; }
        public string? TitleTextColor { get; private set; }
        /// <summary>
        /// Controls the reset link and changes how ShouldSetAllColors judges partial color input.
        /// </summary>
        public bool ShowReset { get; private set; } = false;

        protected override void OnInitialized()
        {
            // Order matters: the related blocks must be found before the output value can be
            // selected, and the output value must exist before valid formats can be derived from
            // its type.
            if (InputPanel != null)
            {
                Title = InputPanel.Title;
                // Description may hold a non-string object, so it is converted to text; null
                // becomes an empty string.
                Description = InputPanel.Description?.ToString() ?? string.Empty;
            
                DashboardPanelIO = new DashboardPanelIO(DbService.Database);
            
                SetDefaults();
                GetRelatedBlocks();
                GetOutputValue();
                GetValidFormats();
            }

            // Any stored custom color means the panel already has a color override, so the reset
            // link is offered from the start.
            if (!string.IsNullOrWhiteSpace(BackgroundColor) || !string.IsNullOrWhiteSpace(TextColor) || !string.IsNullOrWhiteSpace(TitleTextColor))
            {
                ShowReset = true;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Flipping Ready and re-rendering on the first render makes the body inputs appear
            // only on the second render pass.
            if (firstRender)
            {
                Ready = true;
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, as the render tree diffing expects; the main
            // dialog uses 0 to 7 and the warning dialog 8 to 14.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "50%");
            builder.AddComponentParameter(2, "IsDialogShown", IsDialogVisible);
            builder.AddComponentParameter(3, "HideCloseButton", true);
            // Closing the dialog by any means other than the footer is treated the same as
            // pressing Cancel.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCancel));
            builder.AddComponentParameter(5, "Header", (RenderFragment)(header => RenderDialogHeader(header, L["Dashboard.EditPanel"].Value)));
            builder.AddComponentParameter(6, "Body", (RenderFragment)RenderEditBody);
            builder.AddComponentParameter(7, "Footer", (RenderFragment)(footer => RenderDialogFooter(footer,
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel), L["Action.Cancel"].Value,
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClickUpdate), L["Action.Update"].Value)));
            builder.CloseComponent();

            // The confirmation dialog is a sibling of the main dialog and only enters the tree
            // while WarningVisible is true.
            if (WarningVisible)
            {
                builder.OpenComponent<SuperDialog>(8);
                builder.AddComponentParameter(9, "Width", "30%");
                builder.AddComponentParameter(10, "IsDialogShown", WarningVisible);
                // Dismissing the warning only hides it; the main dialog and its edits stay as they
                // are.
                builder.AddComponentParameter(11, "OnCloseDialog", EventCallback.Factory.Create(this, () => WarningVisible = false));
                builder.AddComponentParameter(12, "Header", (RenderFragment)(header => RenderDialogHeader(header, L["Dashboard.RenameConfirmation"].Value)));
                builder.AddComponentParameter(13, "Body", (RenderFragment)(body =>
                {
                    body.OpenElement(0, "div");
                    body.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");
                    body.OpenElement(2, "div");
                    body.AddAttribute(3, "class", "tw-w-full tw-mb-8");
                    body.OpenElement(4, "span");
                    body.AddAttribute(5, "class", "tw-font-Poppins  tw-mb-8");
                    body.AddContent(6, L["Dashboard.PanelNameExists"].Value);
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }));
                // "No" returns to the edit dialog; "Yes" hides the warning and runs the normal
                // update path.
                builder.AddComponentParameter(14, "Footer", (RenderFragment)(footer => RenderDialogFooter(footer,
                    EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClickCancelAfterWarning), L["Action.No"].Value,
                    EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClickUpdateAfterWarning), L["Action.Yes"].Value)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Static helper shared by both dialogs so their headers use the same styling; sequences
        /// restart at 0 because each call builds its own RenderFragment.
        /// </summary>
        private static void RenderDialogHeader(RenderTreeBuilder builder, string text)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the right-aligned two-button footer: an outlined danger-colored cancel button
        /// followed by a default-styled confirm button.
        /// </summary>
        private static void RenderDialogFooter(RenderTreeBuilder builder, EventCallback<MouseEventArgs> onCancel, string cancelText, EventCallback<MouseEventArgs> onConfirm, string confirmText)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", onCancel);
            builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(5, "ButtonClassColor", "danger");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, cancelText)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(7);
            builder.AddComponentParameter(8, "onclick", onConfirm);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, confirmText)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderEditBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");

            // Before Ready is true only the empty wrapper is emitted, so inputs are not built
            // during the very first render.
            if (Ready)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", " tw-w-full tw-pb-8 tw-space-y-3");

                builder.OpenComponent<ValdetorSimpleInputText>(4);
                builder.AddComponentParameter(5, "LabelText", L["Label.Title"].Value);
                builder.AddComponentParameter(6, "PlaceHolderText", L["Dashboard.EnterTitle"].Value);
                builder.AddComponentParameter(7, "Value", Title);
                // Title and Description are updated on every change but nothing is saved until
                // Update is clicked.
                builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Title = value));
                builder.CloseComponent();

                builder.OpenComponent<ValdetorSimpleInputTextArea>(9);
                builder.AddComponentParameter(10, "Rows", (int?)6);
                builder.AddComponentParameter(11, "LabelText", DescriptionTitle);
                builder.AddComponentParameter(12, "PlaceHolderText", L["Dashboard.EnterPanelDescription"].Value);
                builder.AddComponentParameter(13, "Value", Description);
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Description = value));
                builder.CloseComponent();

                // The type and format selectors depend on a calculator parent block; without one
                // the panel keeps its current type and format.
                if (ParentBlock != null)
                {
                    // A selector is only useful when there is a real choice, so it is omitted for
                    // zero or one valid panel type.
                    if (DashboardPanelTypes != null && DashboardPanelTypes.Length > 1)
                    {
                        builder.OpenElement(15, "div");
                        builder.AddAttribute(16, "class", " tw-w-full");
                        builder.OpenElement(17, "label");
                        builder.AddAttribute(18, "class", "tw-font-Poppins ");
                        builder.AddAttribute(19, "for", "panelTypes");
                        builder.AddContent(20, L["Dashboard.PanelTypes"].Value);
                        builder.CloseElement();
                        builder.OpenElement(21, "select");
                        builder.AddAttribute(22, "id", "panelTypes");
                        builder.AddAttribute(23, "class", SelectCssClass);
                        // FormatValue plus CreateBinder and SetUpdatesAttributeName reproduce what
                        // @bind does in Razor markup, keeping the select value and PanelType in
                        // sync.
                        builder.AddAttribute(24, "value", BindConverter.FormatValue(PanelType));
                        builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => PanelType = value, PanelType));
                        builder.SetUpdatesAttributeName("value");
                        foreach (DashboardPanelBase panelType in DashboardPanelTypes)
                        {
                            builder.OpenElement(26, "option");
                            // Option values are class names, so they line up with the
                            // GetType().Name value stored in PanelType by SetDefaults and with the
                            // name passed to the panel factory on save.
                            builder.AddAttribute(27, "value", panelType.GetType().Name);
                            builder.AddContent(28, panelType.GetPanelTypeDisplayName());
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    if (PreviewFormats != null && PreviewFormats.Count > 1)
                    {
                        builder.OpenElement(29, "div");
                        builder.AddAttribute(30, "class", " tw-w-full");
                        builder.OpenElement(31, "label");
                        builder.AddAttribute(32, "class", "tw-font-Poppins ");
                        builder.AddAttribute(33, "for", "formatSelector");
                        builder.AddContent(34, L["Label.Format"].Value);
                        builder.CloseElement();
                        builder.OpenElement(35, "select");
                        builder.AddAttribute(36, "id", "formatSelector");
                        builder.AddAttribute(37, "class", SelectCssClass);
                        builder.AddAttribute(38, "value", BindConverter.FormatValue(Format));
                        builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => Format = value, Format));
                        builder.SetUpdatesAttributeName("value");
                        foreach (KeyValuePair<string, string> previewFormat in PreviewFormats)
                        {
                            builder.OpenElement(40, "option");
                            builder.AddAttribute(41, "value", previewFormat.Key);
                            // Each option shows the current output rendered in that format
                            // followed by the format description, for example a sample value then
                            // " | " then the description text.
                            builder.AddContent(42, GetFormattedPreviewValue(previewFormat.Key) + " | " + previewFormat.Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(43);
                builder.AddComponentParameter(44, "LabelText", L["Dashboard.DisableTitle"].Value);
                builder.AddComponentParameter(45, "Value", DisableTitle);
                builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => DisableTitle = value));
                builder.CloseComponent();

                // Shows a warning while some, but not all, of the three panel colors are set; the
                // same check blocks Update.
                if (ShouldSetAllColors())
                {
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "tw-flex tw-space-x-2 tw-items-center");
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "tw-text-sm tw-font-medium tw-text-warning");
                    builder.AddContent(51, L["Dashboard.SetAllColors"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (ShowReset)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "tw-flex tw-space-x-2 tw-items-center hover:tw-text-primary");
                    // Clicking anywhere in this row clears all three colors through ResetColors.
                    builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetColors));
                    builder.AddMarkupContent(55, ResetIconMarkup);
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "tw-text-sm tw-font-medium");
                    builder.AddContent(58, L["Dashboard.ResetAllColors"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Each picker gets its own outer sequence number because RenderColorPicker opens a
                // region, which lets every call reuse the inner sequence numbers 0 to 18.
                RenderColorPicker(builder, 59, "background", "colorPicker-panelBackground", BackgroundColor, "Dashboard.BackgroundColor");
                RenderColorPicker(builder, 60, "title", "colorPicker-paneltitle", TitleTextColor, "Dashboard.TitleColor");
                RenderColorPicker(builder, 61, "text", "colorPicker-paneltext", TextColor, "Dashboard.TextColor");

                // Regression options are only set up by SetChartDefaults, so this block appears
                // for the bar chart panel types.
                if (EnableRegressionOptions && RegessionTypes != null)
                {
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "tw-mb-2 tw-flex tw-items-center tw-space-x-4 tw-min-w-fit");
                    builder.OpenElement(64, "label");
                    builder.AddAttribute(65, "for", "regressionEnabled");
                    builder.AddAttribute(66, "class", "tw-font-Poppins tw-m-0 tw-min-w-[10rem] ");
                    builder.AddContent(67, L["Dashboard.EnableRegressionLine"].Value);
                    builder.CloseElement();
                    builder.OpenElement(68, "input");
                    builder.AddAttribute(69, "type", "checkbox");
                    builder.AddAttribute(70, "id", "regressionEnabled");
                    builder.AddAttribute(71, "checked", BindConverter.FormatValue(ChartLineEnabled));
                    builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => ChartLineEnabled = value, ChartLineEnabled));
                    // Checkbox binding uses the "checked" attribute instead of "value" so
                    // ChartLineEnabled follows the box state.
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", " tw-w-full");
                    builder.OpenElement(75, "label");
                    builder.AddAttribute(76, "class", "tw-font-Poppins ");
                    builder.AddAttribute(77, "for", "regressionTypes");
                    builder.AddContent(78, L["Dashboard.RegressionTypes"].Value);
                    builder.CloseElement();
                    builder.OpenElement(79, "select");
                    builder.AddAttribute(80, "id", "regressionTypes");
                    builder.AddAttribute(81, "class", SelectCssClass);
                    builder.AddAttribute(82, "value", BindConverter.FormatValue(ChartLineType));
                    builder.AddAttribute(83, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => ChartLineType = value, ChartLineType));
                    builder.SetUpdatesAttributeName("value");
                    foreach (string regressionType in RegessionTypes)
                    {
                        builder.OpenElement(84, "option");
                        builder.AddAttribute(85, "value", regressionType);
                        builder.AddContent(86, regressionType);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one labelled color picker: a swatch showing the effective color, an "Inherited"
        /// marker when no custom color is set, and a visually hidden native color input that the
        /// label opens when clicked.
        /// </summary>
        private void RenderColorPicker(RenderTreeBuilder builder, int sequence, string target, string inputId, string? currentValue, string labelKey)
        {
            // With no custom value this resolves to the theme color for the target, so the swatch
            // and input show what the panel would actually use.
            string color = GetDefaultColor(target, currentValue);

            // The region scopes the inner sequence numbers so the three calls do not collide in
            // the diff.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-6");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", inputId);
            builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-space-x-6 tw-cursor-pointer");

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-w-8 tw-h-8 tw-border tw-rounded");
            builder.AddAttribute(7, "style", "background-color:" + color);
            builder.CloseElement();

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-text-xs tw-font-medium");
            builder.AddContent(10, string.IsNullOrWhiteSpace(currentValue) ? L["Dashboard.Inherited"].Value : "");
            builder.AddContent(11, " ");
            builder.AddContent(12, L[labelKey].Value);
            builder.CloseElement();

            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "color");
            builder.AddAttribute(15, "id", inputId);
            builder.AddAttribute(16, "value", color);
            // The target string tells HandleColorChanged which of the three color properties to
            // assign.
            builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => HandleColorChanged(target, args)));
            builder.AddAttribute(18, "class", "tw-sr-only");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Records the current panel type and applies type-specific defaults before general
        /// options, so ApplyGeneralExtraOptions runs for every panel type.
        /// </summary>
        private void SetDefaults()
        {
            if (InputPanel == null)
            {
                return;
            }
            
            PanelType = InputPanel.GetType().Name;
            
            // Matching on nameof keeps the comparison tied to the class names; other panel types
            // get only the general options.
            switch (PanelType)
            {
                case nameof(DashboardPanelProcessMap):
                    SetProcessMapDefaults();
                    break;
                case nameof(DashboardPanelHorizontalBarChart):
                case nameof(DashboardPanelBarChart):
                    SetChartDefaults();
                    break;
            }

            ApplyGeneralExtraOptions();
        }

        private void SetProcessMapDefaults()
        {
            // Values are read only when the panel already has an options dictionary; the process
            // map color flag is set either way so these keys are written back on save.
            if (InputPanel?.ExtraOptions != null)
            {
                DefaultNodeColor = GetExtraOptionValue("DefaultNodeColor");
                DefaultLinkColor = GetExtraOptionValue("DefaultLinkColor");
                DefaultNodeTextColor = GetExtraOptionValue("DefaultNodeTextColor");
                DefaultLinkTextColor = GetExtraOptionValue("DefaultLinkTextColor");
            }
            
            ShowProcessMapColor = true;
        }

        private void SetChartDefaults()
        {
            ShowChartColor = true;
            
            if (InputPanel?.ExtraOptions != null)
            {
                // Only a boxed bool counts as enabled; any other stored form reads as false.
                ChartLineEnabled = GetExtraOptionValueAsBool("RegressionLineEnabled");
                ChartLineType = GetExtraOptionValue("RegressionLineType");
            }
            
            // Fixed list of regression types offered for bar charts.
            RegessionTypes = new List<string> { "Linear", "Polynomial"};
            EnableRegressionOptions = true;
        }

        private void ApplyGeneralExtraOptions()
        {
            // Without stored options the general fields keep their current values, which are null
            // or false on first load.
            if (InputPanel?.ExtraOptions == null)
            {
                return;
            }

            Format = GetExtraOptionValue("FormatText");
            // The fallback keeps the existing value when the key is absent, because
            // GetExtraOptionValue returns null for a missing key.
            BackgroundColor = GetExtraOptionValue("PanelBackgroundColor") ?? BackgroundColor;
            TextColor = GetExtraOptionValue("PanelTextColor") ?? TextColor;
            TitleTextColor = GetExtraOptionValue("PanelTitleColor") ?? TitleTextColor;
            ChartColor = GetExtraOptionValue("ChartColor");
            DisableTitle = GetExtraOptionValueAsBool("PanelDisableTitle");
        }

        /// <summary>
        /// Returns the stored option formatted as text, null when the key is missing, and an empty
        /// string when there is no input panel. A key that is present but holds null formats to an
        /// empty string rather than null.
        /// </summary>
        private string? GetExtraOptionValue(string key)
        {
            if (InputPanel == null)
            {
                return string.Empty;
            }

            // Creates an empty options dictionary on the input panel itself as a side effect, so
            // later reads and the copy in CopyPanelProperties find a dictionary.
            if (InputPanel.ExtraOptions == null)
            {
                InputPanel.ExtraOptions = new Dictionary<string, object>();
            }

            if (InputPanel.ExtraOptions.TryGetValue(key, out var value))
            {
                return $"{value}";
            }

            return null;
        }

        private bool GetExtraOptionValueAsBool(string key)
        {
            if (InputPanel == null)
            {
                return false;
            }

            if (InputPanel.ExtraOptions == null)
            {
                InputPanel.ExtraOptions = new Dictionary<string, object>();
            }

            // Requires an actual bool; for example a stored string "true" does not match the
            // pattern, so the result is false.
            if (InputPanel.ExtraOptions.TryGetValue(key, out var value)
                && value is bool isEnabled)
            {
                return isEnabled;
            }

            return false;
        }

        private void GetValidFormats()
        {
            // A null SelectedOutput yields a null type, which is passed straight to the format
            // helper.
            Type selectedOutputType = SelectedOutput?.GetType();
            PreviewFormats = GetFormatHelper.GetValidFormats(selectedOutputType);
        }

        /// <summary>
        /// Selects the output value from the calculator block through the dashboard block's data
        /// selector and narrows the factory's valid panels to those that can display it.
        /// </summary>
        private void GetOutputValue()
        {
            try
            {
                // Reset first so that any early exit or exception leaves an empty list, which
                // hides the panel type selector.
                DashboardPanelTypes = Array.Empty<DashboardPanelBase>();
                
                if (ParentBlock != null && PanelDashboardBlock != null)
                {
                    SelectorBase? selector = PanelDashboardBlock.DataSelector;

                    // Selection is only attempted when the calculator block has at least one
                    // output row; a null case view makes this comparison false.
                    if (ParentBlock.OutputCaseView?.Rows.Count > 0)
                    {
                        SelectedOutput = selector?.Select(ParentBlock).OutputValue;

                        //Filter available panels by what is supported for this value type
                        if (SelectedOutput != null)
                        {
                            // The as cast gives null when the factory's result is not an array of
                            // panels, leaving the type list empty.
                            var availablePanels = DashboardPanelFactory.Instance.GetValidPanels(SelectedOutput) as DashboardPanelBase[];
                            if (availablePanels != null)
                            {
                                // Calculator and no-data display panels are left out of the
                                // choices offered to the user.
                                DashboardPanelTypes = availablePanels.Where(panel => 
                                    panel.GetDisplayComponentType().Name != nameof(CalculatorDashboardComponent)
                                    && panel.GetDisplayComponentType().Name != nameof(NoDataDashboardComponent))
                                    .ToArray();
                            }
                        }   
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Resolves the notebook that owns the panel's input block, then that block, then its
        /// parent calculator; any failure, including a null InputPanel, is reported through
        /// MessageService instead of thrown.
        /// </summary>
        private void GetRelatedBlocks()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(InputPanel, nameof(InputPanel));
                // An empty InputBlockId means the panel has no source block, so both block
                // properties remain null.
                if (InputPanel.InputBlockId != Guid.Empty)
                {
                    var currentNotebook = ApplicationState.GetCurrentProject()
                        .FindParentNotebook(InputPanel.InputBlockId);

                    if (currentNotebook != null)
                    {
                        PanelDashboardBlock = currentNotebook.DashboardBlocks
                            .FirstOrDefault(x => x.BlockId == InputPanel.InputBlockId);

                        if (PanelDashboardBlock != null)
                        {
                            // A parent of any type other than CalculatorBlock gives null here.
                            ParentBlock = PanelDashboardBlock.ParentBlock as CalculatorBlock;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Validates the dialog values, rebuilds and saves every panel that shares the input block,
        /// swaps each saved panel into its dashboard, then reports the replaced panels through
        /// OnUpdate.
        /// </summary>
        private async Task HandleOnClickUpdate()
        {
            try
            {
                List<UpdatePanelResult> updatedPanelResults = new();

                // Normalizing to an empty string keeps the length check below from failing on
                // null.
                if (string.IsNullOrWhiteSpace(Title))
                {
                    Title = string.Empty;
                }
                
                // A title of exactly 100 characters passes; 101 or more stops the update.
                if (Title.Length > 100)
                {
                    MessageService.ShowError("Ensure the title is less than 100 characters in length.", null);
                    return;
                }

                // Partial color input is rejected here, so panels are saved with either none of
                // the three colors or all of them.
                if (ShouldSetAllColors())
                {
                    MessageService.ShowInformation("Ensure panel background, title and text colors are all set.");
                    return;
                }

                if (InputPanel == null)
                {
                    MessageService.ShowError("Input panel is null.", null);
                    return;
                }

                // All panels reading the same block are updated together; when none are found the
                // edited panel is updated alone.
                List<DashboardPanelBase>? relatedPanels = GetRelatedPanels(InputPanel.InputBlockId);
                
                if (relatedPanels != null && relatedPanels.Any())
                {
                    // Each related panel receives the same title, description, type and options
                    // from this dialog, not only the one being edited.
                    updatedPanelResults.AddRange(relatedPanels.Select(UpdatePanel));
                }
                else
                {
                    updatedPanelResults.Add(UpdatePanel(InputPanel));
                }

                List<UpdatePanelResult> successfulUpdates = updatedPanelResults.Where(x => x.Success).ToList();
                List<UpdatePanelResult> failedUpdates = updatedPanelResults.Where(x => !x.Success).ToList();

                // Failures are reported but do not stop the successful panels from being applied.
                if (failedUpdates.Any())
                {
                    List<string> errorMessages = failedUpdates.Select(x => x.ErrorMessage ?? "").ToList();
                    MessageService.ShowErrors(errorMessages);
                }

                List<DashboardPanelBase> updatedPanels = new();

                if (successfulUpdates.Any())
                {
                    foreach (var panel in successfulUpdates.Select(x => x.Panel))
                    {
                        if (panel != null)
                        {
                            var dashboard = GetDashboard(panel.DashboardId);

                            if (dashboard != null)
                            {
                                // Panels are matched by Id within the dashboard that owns them,
                                // which works because UpdatePanel keeps the original Id.
                                DashboardPanelBase? panelToUpdate = dashboard.DashboardPanels
                                    .FirstOrDefault(x => x.Id == panel.Id);
                                
                                if (panelToUpdate != null)
                                {
                                    // The index of the old instance is the slot where the new
                                    // instance is placed by SetPanel.
                                    int index = Array.IndexOf(dashboard.DashboardPanels, panelToUpdate);
                                    dashboard.SetPanel(index, panel);
                                    updatedPanels.Add(panel);
                                }
                            }
                        }
                    }
                }
                
               await OnUpdate.InvokeAsync(updatedPanels);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }
        
        /// <summary>
        /// Runs after the user confirms the warning; the warning is hidden first so the next render
        /// shows the main dialog only.
        /// </summary>
        private async Task HandleOnClickUpdateAfterWarning()
        {
            WarningVisible = false;
            await HandleOnClickUpdate();
        }

        /// <summary>
        /// Only the local copy of IsDialogVisible changes; the parent decides through OnCancel
        /// whether the dialog really closes.
        /// </summary>
        private async Task HandleCancel()
        {
            IsDialogVisible = false;
            await OnCancel.InvokeAsync(EventCallback.Empty);
        }
        
        /// <summary>
        /// Keeps the edit dialog open after declining the warning and re-renders so the warning
        /// disappears.
        /// </summary>
        private void HandleOnClickCancelAfterWarning()
        {
            WarningVisible = false;
            IsDialogVisible = true;
            StateHasChanged();
        }
        
        private async Task HandleOnRenameDialogClose()
        {
            if (!WarningVisible)
            {
                await IsDialogVisibleChanged.InvokeAsync();
            }
        }
        
        /// <summary>
        /// Builds a replacement panel of the selected type rather than editing the old instance, so
        /// changing the type creates an object of a different class. Returns a result object
        /// instead of throwing.
        /// </summary>
        private UpdatePanelResult UpdatePanel(DashboardPanelBase inputPanel)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(PanelType))
                {
                    return new UpdatePanelResult
                    {
                        Success = false,
                        ErrorMessage = "Please select a valid panel type."
                    };
                }

                // The factory is given a class name, for example the name produced by
                // GetType().Name on an existing panel; a name it cannot create gives null.
                DashboardPanelBase? newPanel = DashboardPanelFactory.Instance.CreateDashboardPanel(PanelType);
                
                if (newPanel == null)
                {
                    return new UpdatePanelResult
                    {
                        Success = false,
                        ErrorMessage = "A valid panel type is required."
                    };
                }
                
                // Copying must precede UpdateExtraOptions, which writes into the options
                // dictionary that the copy assigns.
                CopyPanelProperties(inputPanel, newPanel);
                UpdateExtraOptions(newPanel);

                ArgumentNullException.ThrowIfNull(DashboardPanelIO, nameof(DashboardPanelIO));
                
                // The second argument is passed through to DashboardPanelIO.Save unchanged; a
                // false result is treated as a failed save for this panel.
                if (!DashboardPanelIO.Save(newPanel, true))
                {
                    return new UpdatePanelResult
                    {
                        Success = false,
                        ErrorMessage = $"Failed to save panel: Id - {inputPanel.Id} Title - {inputPanel.Title}",
                    };
                }

                return new UpdatePanelResult
                {
                    Success = true,
                    Panel = newPanel
                };
            }
            catch (Exception ex)
            {
               // Exceptions become a failed result carrying the exception and a message with the
               // panel id and title, so one bad panel does not end the loop over related panels.
               return new UpdatePanelResult
               {
                   Success = false,
                   Exception = ex,
                   ErrorMessage = $"Failed to update panel: Id - {inputPanel.Id} Title - {inputPanel.Title} Ex - {ex.Message}",
               };
            }
        }

        /// <summary>
        /// Carries identity, layout and creation data over from the old panel, takes title and
        /// description from the dialog, and stamps the modification time in UTC with the current
        /// user.
        /// </summary>
        private void CopyPanelProperties(DashboardPanelBase inputPanel, DashboardPanelBase newPanel)
        {
            newPanel.Id = inputPanel.Id;
            newPanel.Title = Title;
            newPanel.Description = Description;
            newPanel.InputBlockId = inputPanel.InputBlockId;
            newPanel.Row = inputPanel.Row;
            newPanel.Column = inputPanel.Column;
            newPanel.DashboardId = inputPanel.DashboardId;
            newPanel.DateCreated = inputPanel.DateCreated;
            newPanel.CreatedByUserId = inputPanel.CreatedByUserId;
            newPanel.CreatedByUserDisplayName = inputPanel.CreatedByUserDisplayName;
            newPanel.SizeX = inputPanel.SizeX;
            newPanel.SizeY = inputPanel.SizeY;
            newPanel.DateModified = DateTime.UtcNow;
            newPanel.ModifiedByUserId = ApplicationState.GetCurrentUserId();
            newPanel.ModifiedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
            // A panel without options gets a new empty dictionary so UpdateExtraOptions has
            // somewhere to write.
            newPanel.ExtraOptions = inputPanel.ExtraOptions ?? new();
        }
        
        /// <summary>
        /// Writes the dialog's settings into the new panel's options; general keys are always
        /// written, even when their value is null.
        /// </summary>
        private void UpdateExtraOptions(DashboardPanelBase newPanel)
        {
            ArgumentNullException.ThrowIfNull(newPanel, nameof(newPanel));
            ArgumentNullException.ThrowIfNull(newPanel.ExtraOptions, nameof(newPanel.ExtraOptions));
            
            //Check for general options
            newPanel.ExtraOptions["DefaultPanelType"] = PanelType;
            newPanel.ExtraOptions["FormatText"] = Format;
            newPanel.ExtraOptions["PanelBackgroundColor"] = BackgroundColor;
            newPanel.ExtraOptions["PanelTextColor"] = TextColor;
            newPanel.ExtraOptions["PanelTitleColor"] = TitleTextColor;
            newPanel.ExtraOptions["PanelDisableTitle"] = DisableTitle;
              
            // Type-specific keys are written only for the types whose defaults were set up, so a
            // process map panel gets no regression keys.
            if (EnableRegressionOptions)
            {
                newPanel.ExtraOptions["RegressionLineEnabled"] = ChartLineEnabled;
                newPanel.ExtraOptions["RegressionLineType"] = ChartLineType;
            }

            if (ShowChartColor)
            {
                newPanel.ExtraOptions["ChartColor"] = ChartColor;
            }

            if (ShowProcessMapColor)
            {
                newPanel.ExtraOptions["DefaultNodeColor"] = DefaultNodeColor;
                newPanel.ExtraOptions["DefaultLinkColor"] = DefaultLinkColor;
                newPanel.ExtraOptions["DefaultNodeTextColor"] = DefaultNodeTextColor;
                newPanel.ExtraOptions["DefaultLinkTextColor"] = DefaultLinkTextColor;
            }
        }

        /// <summary>
        /// Collects panels reading the given block from project dashboards and notebook dashboards;
        /// returns null rather than an empty list when there are none.
        /// </summary>
        private List<DashboardPanelBase>? GetRelatedPanels(Guid? inputBlockId)
        {
            // No source block means nothing can be shared, so the caller falls back to the single
            // edited panel.
            if (inputBlockId == null
                || inputBlockId == Guid.Empty)
            {
                return null;
            }

            if (ApplicationState == null
                || ApplicationState.GetCurrentProject() == null)
            {
                return null;
            }

            ValdetorProject project = ApplicationState.GetCurrentProject();

            var projectDashboardPanels = project.Dashboards
                .SelectMany(x => x.DashboardPanels)
                .Where(p => p.InputBlockId == inputBlockId)
                .ToList();

            // Notebooks without a dashboard are skipped before flattening their panels.
            var notebookDashboardPanels = project.GetAllNotebooks()
                .Select(x => x.NotebookDashboard)
                .Where(x => x != null)
                .SelectMany(x => x.DashboardPanels)
                .Where(p => p.InputBlockId == inputBlockId)
                .ToList();

            if (projectDashboardPanels == null
                && notebookDashboardPanels == null)
            {
                return null;
            }

            // Union drops entries that compare equal, so a panel object found in both searches is
            // listed once.
            var combinedPanels = (projectDashboardPanels ?? new())
                .Union(notebookDashboardPanels ?? new())
                .ToList();

            if (!combinedPanels.Any())
            {
                return null;
            }
            
            return combinedPanels;
        }
        
        /// <summary>
        /// Looks for the dashboard by id among project dashboards first, then among notebook
        /// dashboards; returns null when neither has it.
        /// </summary>
        private ValdetorDashboard? GetDashboard(Guid dashboardId)
        {
            var currentProject = ApplicationState.GetCurrentProject();

            ValdetorDashboard? dashboard = currentProject.Dashboards.FirstOrDefault(x => x.DashboardId == dashboardId);

            if (dashboard == null)
            {
                dashboard = currentProject.GetAllNotebooks()
                    .Select(x => x.NotebookDashboard)
                    .FirstOrDefault(x => x != null && x.DashboardId == dashboardId);
            }
            
            return dashboard;
        }

        /// <summary>
        /// After a reset or with no stored colors, it is true only when one or two of the three
        /// colors are set. Once ShowReset is true it is true unless all three are set, for example
        /// a background color with no title or text color gives true.
        /// </summary>
        private bool ShouldSetAllColors()
        {
            bool noBackgroundColor = string.IsNullOrWhiteSpace(BackgroundColor);
            bool noTitleColor = string.IsNullOrWhiteSpace(TitleTextColor);
            bool noTextColor = string.IsNullOrWhiteSpace(TextColor);
            
            bool allColorsSet = !string.IsNullOrWhiteSpace(BackgroundColor)
                                && !string.IsNullOrWhiteSpace(TitleTextColor)
                                && !string.IsNullOrWhiteSpace(TextColor);

            if (ShowReset)
            {
                return !allColorsSet;
            }
            
            // With ShowReset false this is true for partial input only; none set gives false, all
            // set gives false.
            return (!noBackgroundColor || !noTitleColor || !noTextColor) && !allColorsSet;
        }

        private bool HasBackgroundColorChanged()
        {
            if (InputPanel?.ExtraOptions == null)
            {
                return false;
            }

            string? ogColor = InputPanel.ExtraOptions["PanelBackgroundColor"] as string;

            return BackgroundColor == ogColor;
        }

        private bool HasTitleColorChanged()
        {
            if (InputPanel?.ExtraOptions == null)
            {
                return false;
            }

            string? ogColor = InputPanel.ExtraOptions["PanelTitleColor"] as string;

            return TitleTextColor == ogColor;
        }

        private bool HasTextColorChanged()
        {
            if (InputPanel?.ExtraOptions == null)
            {
                return false;
            }

            string? ogColor = InputPanel.ExtraOptions["PanelTextColor"] as string;
            
            return TextColor == ogColor;
        }

        /// <summary>
        /// Any change marks the panel as having custom colors and stores the picker value as text
        /// in the matching property; an unknown target changes nothing.
        /// </summary>
        private async Task HandleColorChanged(string target, ChangeEventArgs args)
        {
            ShowReset = true;
            
            switch (target)
            {
                case "background":
                    BackgroundColor = $"{args.Value}";
                    break;
                case "title":
                    TitleTextColor = $"{args.Value}";
                    break;
                case "text":
                    TextColor = $"{args.Value}";
                    break;
            }

            // Yields briefly before asking for a re-render through the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Clears all three colors so the panel falls back to theme colors, and hides the reset
        /// link; ShouldSetAllColors then returns false.
        /// </summary>
        private async Task ResetColors()
        {
            BackgroundColor = null;
            TitleTextColor = null;
            TextColor = null;
            ShowReset = false;
           
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns the custom color when set, otherwise the theme's hex value for the matching
        /// theme color name; unknown targets give an empty string.
        /// </summary>
        private string GetDefaultColor(string target, string? currentValue = null)
        {
            switch (target)
            {
                case "background":
                    return string.IsNullOrWhiteSpace(currentValue) ? ApplicationTheme.GetHexColorFromName("background") : currentValue;
                case "title":
                    return string.IsNullOrWhiteSpace(currentValue) ? ApplicationTheme.GetHexColorFromName("headertext") : currentValue;
                case "text":
                    return string.IsNullOrWhiteSpace(currentValue) ? ApplicationTheme.GetHexColorFromName("bodytext") : currentValue;
                default:
                   return string.Empty;
            }
        }

        /// <summary>
        /// Formats the selected output for one format key; decimal, double and float go through the
        /// tenant-aware overloads, other types through the overload without a tenant.
        /// </summary>
        private string GetFormattedPreviewValue(string formatKey)
        {
            if (SelectedOutput == null)
            {
                return string.Empty;
            }

            try
            {
                var tenantId = ApplicationState.GetCurrentTenantId();
                
                Type selectedOutputType = SelectedOutput?.GetType();
                
                if (selectedOutputType == typeof(decimal))
                {
                    // Casting the dynamic value to its exact runtime type unboxes it so the typed
                    // overload is chosen.
                    decimal selectedDecimal = (decimal) SelectedOutput;
                    return GetFormatHelper.GetFormattedValue(selectedDecimal, formatKey, tenantId);
                }
                
                if (selectedOutputType == typeof(double))
                {
                    double selectedDouble = (double) SelectedOutput;
                    return GetFormatHelper.GetFormattedValue(selectedDouble, formatKey, tenantId);
                }
                
                if (selectedOutputType == typeof(float))
                {
                    float selectedFloat = (float) SelectedOutput;
                    return GetFormatHelper.GetFormattedValue(selectedFloat, formatKey, tenantId);
                }
                
                return GetFormatHelper.GetFormattedValue(SelectedOutput, formatKey);
            }
            catch
            {
                return GetFormatHelper.GetFormattedValue(SelectedOutput, formatKey);
            }
        }
    }
}
