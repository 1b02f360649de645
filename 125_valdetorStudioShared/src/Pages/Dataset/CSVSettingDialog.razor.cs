/*
 * Shows a modal dialog where the user checks and adjusts how the CSV file at FilePath is read
 * (encoding, delimiter and culture) and previews the parsed data in a grid. OnInitialized builds
 * the option lists and the CsvHelper. On first render the helper detects the file's settings and
 * SetTableList loads a preview; until then the body shows a loading indicator. Picking a preset
 * delimiter or typing a custom one reloads the preview, and CheckTableColumnCount disables the
 * Next button when the result looks wrongly split. The settings handlers all change one shared
 * CsvFileEncodingEtc instance, which is passed to OnSaveSettings when Next is pressed; closing the
 * dialog raises OnClose with true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using MessageService = valdetor.Shared.Services.MessageService;
using ProgressBarComponent = valdetor.Shared.Components.ProgressBar.ProgressBar;
using SuperDialog = valdetor.Super.Components.Dialog.SuperDialog;
using SuperToggle = valdetor.Super.Components.Button.SuperToggle;
using SuperButton = valdetor.Super.Components.Button.SuperButton;
using ButtonType = valdetor.Super.Components.Button.ButtonType;
using SuperDataTableGrid = valdetor.Super.Components.Grid.SuperDataTable.SuperDataTableGrid;
using GridSelectionMode = valdetor.Super.Components.Grid.SuperDataTable.GridSelectionMode;
using GeneralErrorComponent = valdetor.Super.Components.Error.GeneralErrorComponent;
using SuperLoadingComponent = valdetor.Super.Components.Status.SuperLoadingComponent;
using valdetor.Engine.IO.Csv;
using valdetor.Studio.Shared.Resources;
using System.Data;

namespace valdetor.Studio.Shared.Pages.Dataset
{
    public class CSVSettingDialog : ComponentBase
    {
        private const string FieldLabelClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext active";
        private const string DoneIconClass = "tw-text-green-500 fa fa-check-circle";
        private const string PendingIconClass = "far fa-circle";

        // The default delimiter value will always be "$Other"
        public string OtherDelimiterValue { get; set; } = "$Other";

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }
        [Parameter]
        public EventCallback<CsvFileEncodingEtc> OnSaveSettings { get; set; }
        [Parameter]
        public string FilePath { get; set; }
        [Parameter]
        public bool Reupload { get; set; }
        [Inject] private MessageService MessageService { get; set; }
        [Inject] private Microsoft.Extensions.Logging.ILogger<CSVSettingDialog> Log { get; set; }
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Null until OnAfterRender's detection succeeds. RenderSettings dereferences it without a
        /// check, which works because RenderSettings only runs once Ready is true, and Ready is set
        /// only after this is assigned.
        /// </summary>
        public CsvFileEncodingEtc EncodingEtc { get; private set; }
             
        /// <summary>
        /// Keyed by the localized label shown in the dropdown. The value is the actual delimiter
        /// string written into DesiredDelimiter when that option is picked.
        /// </summary>
        public Dictionary<string, string> DelimiterValidValues { get; private set; }

        /// <summary>
        /// Stays false if detection or setup throws in OnAfterRender, so the body keeps showing the
        /// loading indicator in that case.
        /// </summary>
        public bool Ready { get; private set; } = false;

        /// <summary>
        /// Holds the latest preview result. A failed reload leaves the previous table in place.
        /// </summary>
        private DataTable Table { get; set; }

        public bool ShowCSVProgressDialog { get; private set; } = false;

        public CsvHelper CsvHelper { get; private set; }

        public int LoadPercent { get; private set; }

        public int DetectPercent { get; private set; }

        public List<Encoding> EncodingValues { get; private set; }

        public List<RegionInfo> Countries { get; private set; }

        /// <summary>
        /// Maps each listed region to the first specific culture found for it, so SetCulture can
        /// turn a chosen country into a CultureInfo.
        /// </summary>
        public Dictionary<RegionInfo, CultureInfo> CountryCultures { get; private set; }

        /// <summary>
        /// Null until SetCulture finds a match. Only a non-null value is copied into
        /// EncodingEtc.DesiredCulture.
        /// </summary>
        public CultureInfo CurrentCulture { get; set; }

        public RegionInfo CurrentRegion { get; set; }

        /// <summary>
        /// True when the delimiter in use is none of the four presets, which shows the free-text
        /// delimiter input next to the dropdown.
        /// </summary>
        public bool CustomDelimiter { get; private set; }

        /// <summary>
        /// Drives the Disabled state of the Next button in RenderFooter; set by
        /// CheckTableColumnCount after each successful preview load.
        /// </summary>
        public bool IncorrectColumnCount { get; private set; } = false;

        /// <summary>
        /// Builds everything that does not need the file. Reading the file is deferred to
        /// OnAfterRender, so the dialog can render its loading state first. An exception at any
        /// step skips the remaining steps and is logged and shown as a data grid error.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                LoadPercent = 0;
                DetectPercent = 0;

                // Initialize the CSVHelper
                CsvHelper = new CsvHelper();
                // Subscribed before any load or detection runs, so the progress dialog's bars
                // receive every update these events report.
                CsvHelper.LoadProgressChanged += CsvHelper_LoadProgressChanged;
                CsvHelper.DetectProgressChanged += CsvHelper_DetectProgressChanged;

                // Add the possible selectable encodings
                EncodingValues = new List<Encoding>() { Encoding.ASCII, Encoding.Latin1, Encoding.Unicode, Encoding.UTF8, Encoding.UTF32 };

                // Add a bunch of valid delimiter values
                DelimiterValidValues = new Dictionary<string, string>()
                {
                    { L["CSV.Tab"], "\t" },
                    { L["CSV.Semicolon"], ";" },
                    { L["CSV.Comma"], "," },
                    { L["CSV.Space"], " " },
                };

                // Prepare the culture values
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

                Countries = new List<RegionInfo>();
                CountryCultures = new Dictionary<RegionInfo, CultureInfo>();

                // Several cultures can share one region, so only the first culture returned for
                // each region English name is kept. For example, if two cultures both yield
                // "United States", the one earlier in the returned array becomes that country's
                // culture.
                foreach (var culture in cultures)
                {
                    var country = new RegionInfo(culture.Name);
                    if (!Countries.Any(x => x.EnglishName == country.EnglishName))
                    {
                        Countries.Add(country);
                        CountryCultures.Add(country, culture);
                    }
                }
                // Sorting happens after the dedup loop, so which culture wins for a region depends
                // on GetCultures order, not on this alphabetical order.
                Countries = Countries.OrderBy(x => x.EnglishName).ToList();

                // Add the American culture
                CurrentRegion = Countries.FirstOrDefault(x => x.TwoLetterISORegionName == "US");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(L["CSV.ErrorDataGrid"]);
            }            
        }

        /// <summary>
        /// Runs detection only once, on the first render, after the loading placeholder is on
        /// screen. StateHasChanged is needed because a render triggered from OnAfterRender does not
        /// otherwise happen.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    Table = new DataTable();
                    EncodingEtc = CsvHelper.DetectEncodingEtc(FilePath);
                    // Any detected delimiter outside the four preset values switches on the custom
                    // input. For example, a detected "|" gives CustomDelimiter true and shows "|"
                    // in the text box.
                    CustomDelimiter = (!(EncodingEtc.DesiredDelimiter == "\t" || EncodingEtc.DesiredDelimiter == ";" || EncodingEtc.DesiredDelimiter == "," || EncodingEtc.DesiredDelimiter == " "));
                    // The preview loads before Ready is set, so the first settings view already
                    // contains the table and the column-count result.
                    SetTableList();
                    Ready = true;
                    StateHasChanged();
                } catch (Exception ex)
                {
                    Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                    MessageService.ShowError(L["CSV.UnableToLoadData"], ex);
                }
            }
        }

        /// <summary>
        /// Raised by CsvHelper during detection; each report stores the percent and re-renders the
        /// progress bars.
        /// </summary>
        private void CsvHelper_DetectProgressChanged(ProgressChangedEventArgs e)
        {
            DetectPercent = e.ProgressPercentage;
            StateHasChanged();
        }

        /// <summary>
        /// Same pattern as the detect handler, for the loading step shown as the first progress
        /// row.
        /// </summary>
        private void CsvHelper_LoadProgressChanged(ProgressChangedEventArgs e)
        {
            LoadPercent = e.ProgressPercentage;
            StateHasChanged();
        }

        /// <summary>
        /// The option value is the delimiter itself, except for the "Other" option, whose value is
        /// OtherDelimiterValue. Choosing "Other" only reveals the text input and keeps the current
        /// delimiter and preview until the user types one.
        /// </summary>
        private void SetDelimiter(ChangeEventArgs args)
        {
            var delimiter = $"{args.Value}";
            CustomDelimiter = (delimiter == OtherDelimiterValue);
            if (!CustomDelimiter)
            {
                EncodingEtc.DesiredDelimiter = delimiter;
                SetTableList();
            }
        }

        /// <summary>
        /// Overwrites OtherDelimiterValue with the typed text, so the "Other" option's value then
        /// equals the custom delimiter. The select's value still matches an option, and picking
        /// "Other" again keeps CustomDelimiter true. Example: typing "|" sets both values to "|"
        /// and reloads the preview split on "|".
        /// </summary>
        private void SetCustomDelimiter(ChangeEventArgs args)
        {
            var delimiter = $"{args.Value}";
            OtherDelimiterValue = delimiter;
            EncodingEtc.DesiredDelimiter = delimiter;
            SetTableList();
        }

        /// <summary>
        /// Fewer than 3 columns is taken to mean the delimiter split the rows wrongly. For example,
        /// a semicolon file read with "," usually yields a single column, which is flagged and
        /// disables Next. A null table clears the flag.
        /// </summary>
        private void CheckTableColumnCount()
        {
            if (Table != null && Table.Columns.Count < 3)
            {
                MessageService.ShowError(L["CSV.EnsureDelimiter"]);
                IncorrectColumnCount = true;
                StateHasChanged();
                return;
            }
            IncorrectColumnCount = false;
            StateHasChanged();
        }

        /// <summary>
        /// Matches on EncodingName because that display name is what each option carries as its
        /// value. It updates the settings only and does not reload the preview.
        /// </summary>
        private void SetEncoding(ChangeEventArgs args)
            => EncodingEtc.DesiredEncoding = EncodingValues.FirstOrDefault(x => x.EncodingName == $"{args.Value}");

        /// <summary>
        /// Hands over the same EncodingEtc instance the handlers have been changing, not a copy
        /// made here.
        /// </summary>
        private async Task HandleSaveCSVSettings()
        {
            await OnSaveSettings.InvokeAsync(EncodingEtc);
        }

        /// <summary>
        /// Brackets the load with the progress-dialog flag. The flag is cleared after the
        /// try/catch, so the progress dialog closes even when loading throws. On failure, Table and
        /// IncorrectColumnCount keep their previous values because CheckTableColumnCount is
        /// skipped.
        /// </summary>
        private void SetTableList()
        {
            ShowCSVProgressDialog = true;
            StateHasChanged();
            try
            {
                // The current EncodingEtc settings (encoding, delimiter, culture) decide how the
                // file is parsed into a string-typed DataTable for the grid.
                Table = CsvHelper.LoadCsvToStringDataTable(FilePath, 250, EncodingEtc);
                CheckTableColumnCount();
            } catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(L["CSV.UnableToLoadData"], ex);
            }
            ShowCSVProgressDialog = false;
            StateHasChanged();
        }

        /// <summary>
        /// Looks up the selected value by two-letter ISO region code. CurrentRegion is assigned
        /// even when nothing matches, so a miss sets it to null and leaves DesiredCulture
        /// unchanged.
        /// </summary>
        private void SetCulture(ChangeEventArgs args)
        {
            try
            {
                CurrentRegion = Countries.FirstOrDefault(x => x.TwoLetterISORegionName == $"{args.Value}");
                if (CurrentRegion != null)
                {
                    CurrentCulture = CountryCultures.GetValueOrDefault(CurrentRegion);
                    if (CurrentCulture != null)
                    {
                        EncodingEtc.DesiredCulture = CurrentCulture;
                    }
                }
            } catch (Exception ex)
            {
                Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(L["CSV.UnableToSetCulture"], ex);
            }
        }

        /// <summary>
        /// Blazor diffs the tree by these sequence numbers, so each call site needs its own fixed
        /// number. Numbers must stay unique and ordered within this method when elements are added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Main settings dialog
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "75%");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            // Any close request from the dialog is reported to the parent as OnClose(true). This
            // component does not hide itself.
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
            builder.AddAttribute(4, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(5, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(6, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();

            // Progress dialog shown while the preview is loading
            if (ShowCSVProgressDialog)
            {
                // Rendered as a second dialog only while SetTableList has the flag set. It passes
                // no header, footer or close callback.
                builder.OpenComponent<SuperDialog>(7);
                builder.AddComponentParameter(8, "Height", "75%");
                builder.AddComponentParameter(9, "Width", "75%");
                builder.AddComponentParameter(10, "IsDialogShown", true);
                builder.AddAttribute(11, "Body", (RenderFragment)RenderProgressBody);
                builder.CloseComponent();
            }
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-semibold tw-text-lg");
            builder.AddContent(2, L["CSV.Title"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// The two branches use separate sequence ranges (0 to 4 and 10 to 12), so switching from
        /// loading to ready is diffed as different content.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            if (!Ready)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-center tw-w-full");
                builder.AddAttribute(2, "style", "height:500px;");
                builder.OpenComponent<SuperLoadingComponent>(3);
                builder.AddComponentParameter(4, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // Wraps the settings so an exception thrown while rendering them shows
            // GeneralErrorComponent in the body instead of failing the whole dialog.
            builder.OpenComponent<ErrorBoundary>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderSettings);
            builder.AddAttribute(12, "ErrorContent", (RenderFragment<Exception>)(context => errorBuilder =>
            {
                errorBuilder.OpenComponent<GeneralErrorComponent>(0);
                errorBuilder.AddComponentParameter(1, "AdditionalMessage", L["CSV.ErrorLoadingComponent"].Value);
                errorBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-4");

            // Toggle allowing the user to change the encoding
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-item-center tw-space-x-4");
            AddFieldLabel(builder, 4, L["CSV.ChangeEncoding"].Value);
            builder.OpenComponent<SuperToggle>(5);
            builder.AddComponentParameter(6, "ToggleState", EncodingEtc.AllowUserToChangeEncoding);
            builder.AddComponentParameter(7, "OnToggled", EventCallback.Factory.Create<bool>(this, x => EncodingEtc.AllowUserToChangeEncoding = x));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-between");

            // Encoding selection
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-space-y-2");
            AddFieldLabel(builder, 14, L["CSV.Encoding"].Value);
            builder.OpenElement(15, "select");
            // The encoding dropdown is usable only while the toggle above allows the user to
            // change the encoding.
            builder.AddAttribute(16, "disabled", !EncodingEtc.AllowUserToChangeEncoding);
            builder.AddAttribute(17, "value", EncodingEtc.DesiredEncoding.EncodingName);
            builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetEncoding));
            builder.AddAttribute(19, "class", "tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg tw-border tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
            // Reusing the same sequence numbers for every loop iteration is the normal Blazor
            // pattern, because each pass emits the same structure.
            foreach (var encoding in EncodingValues)
            {
                builder.OpenElement(20, "option");
                builder.AddAttribute(21, "value", encoding.EncodingName);
                builder.AddContent(22, encoding.EncodingName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Delimiter selection
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-flex-col tw-space-y-2");
            AddFieldLabel(builder, 32, L["CSV.Delimiter"].Value);
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-item-center tw-space-x-2");
            builder.OpenElement(35, "select");
            builder.AddAttribute(36, "value", EncodingEtc.DesiredDelimiter);
            builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetDelimiter));
            builder.AddAttribute(38, "class", "tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg tw-border tw-w-44 tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
            foreach (var delimiter in DelimiterValidValues)
            {
                builder.OpenElement(39, "option");
                builder.AddAttribute(40, "value", delimiter.Value);
                builder.AddContent(41, delimiter.Key);
                builder.CloseElement();
            }
            // Appended after the presets with OtherDelimiterValue as its value. Before any custom
            // entry this is "$Other", which is the value SetDelimiter checks for.
            builder.OpenElement(42, "option");
            builder.AddAttribute(43, "value", OtherDelimiterValue);
            builder.AddContent(44, "Other");
            builder.CloseElement();
            builder.CloseElement();
            if (CustomDelimiter)
            {
                builder.OpenElement(45, "input");
                builder.AddAttribute(46, "type", "text");
                builder.AddAttribute(47, "value", EncodingEtc.DesiredDelimiter);
                builder.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetCustomDelimiter));
                builder.AddAttribute(49, "class", "tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg tw-border tw-w-28 tw-py-2 tw-px-3 tw-text-sm tw-font-Poppins");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Culture selection
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-flex tw-flex-col tw-space-y-2");
            AddFieldLabel(builder, 52, L["CSV.Culture"].Value);
            builder.OpenElement(53, "select");
            // Both the select value and each option value are RegionInfo objects, which Blazor
            // renders as their string form. SetCulture compares that string against
            // TwoLetterISORegionName.
            builder.AddAttribute(54, "value", (object)CurrentRegion);
            builder.AddAttribute(55, "class", "tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg tw-border tw-py-2 tw-px-3 tw-text-md tw-font-Poppins");
            builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetCulture));
            foreach (var country in Countries)
            {
                builder.OpenElement(57, "option");
                builder.AddAttribute(58, "value", (object)country);
                builder.AddContent(59, country.EnglishName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Preview of the loaded data
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-h-96 tw-w-full");
            // The grid is left out while Table is null, so the preview area stays an empty
            // fixed-height box.
            if (Table != null)
            {
                builder.OpenComponent<SuperDataTableGrid>(62);
                builder.AddComponentParameter(63, "GridData", Table);
                builder.AddComponentParameter(64, "SelectionMode", GridSelectionMode.None);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Next is disabled while IncorrectColumnCount is set, so settings that split rows into
        /// fewer than 3 columns cannot be passed on to the next step.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full");
            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "ButtonType", ButtonType.Primary);
            builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveCSVSettings));
            builder.AddComponentParameter(5, "Disabled", IncorrectColumnCount);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(0, "span");
                contentBuilder.AddContent(1, L["Action.Next"].Value);
                contentBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the two CsvHelper phases side by side, each with the percent last reported by its
        /// progress event.
        /// </summary>
        private void RenderProgressBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-items-center tw-justify-center");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-grid tw-grid-cols-2 tw-gap-4");
            AddProgressStep(builder, 4, LoadPercent, L["CSV.LoadingData"].Value);
            AddProgressStep(builder, 5, DetectPercent, L["CSV.AnalyzingData"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives the label its own sequence space, so the fixed numbers 0 to 2 inside
        /// cannot clash with the caller's numbers. Callers can therefore use this helper at any
        /// position.
        /// </summary>
        private static void AddFieldLabel(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", FieldLabelClass);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Also region-scoped, like AddFieldLabel. The icon switches to the check mark only at 100
        /// or more: 100 shows the check, while 99 still shows the empty circle.
        /// </summary>
        private static void AddProgressStep(RenderTreeBuilder builder, int sequence, int percent, string text)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-4");
            builder.OpenElement(2, "i");
            builder.AddAttribute(3, "class", percent >= 100 ? DoneIconClass : PendingIconClass);
            builder.CloseElement();
            builder.OpenElement(4, "span");
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-w-full");
            builder.OpenComponent<ProgressBarComponent>(8);
            builder.AddComponentParameter(9, "Progress", percent);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
