/*
 * Lets a user build a list of new column definitions through a table and a dialog form, and
 * reports each change to the parent. The list is taken from the NewColumnList parameter once, at
 * initialization. The header button opens the dialog, whose inputs write straight into the
 * CurrentColumn properties through their change callbacks. Add turns those values into an
 * EnricmentColumnInfo, appends it unless the name is already present, raises OnSubmit with the
 * whole list, resets the fields and closes the dialog. Each row's delete icon removes its entry
 * and raises OnSubmit again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Enrichment.Operators.Python;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EnumExtensions = valdetor.Shared.Extensions.EnumExtensions;

namespace valdetor.DatasetOperatorViews.Generic
{
    /// <summary>
    /// There is no markup template, because BuildRenderTree is overridden. All rendering and event
    /// wiring happen in BuildRenderTree and in the body and footer builders below.
    /// </summary>
    public class NewColumnSelector : ComponentBase
    {
        /// <summary>
        /// Path markup for the delete icon. It is shared by the live icon in each row and by the
        /// hidden copy in the header, so both draw inside the same 24 by 24 viewBox.
        /// </summary>
        private const string DeleteIconPath = "<path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path>";

        /// <summary>
        /// Static header row. Its cell widths (flex-1, 1/5 and three 1/6) match the row cells built
        /// in BuildRenderTree. The last cell holds an invisible copy of the icon, so the header
        /// reserves the same width as the delete column and the labels line up with the row values.
        /// </summary>
        private const string TableHeaderMarkup =
            "<div class=\"tw-flex tw-items-center tw-space-x-2 tw-w-full tw-font-Poppins tw-font-semibold tw-text-sm tw-text-white tw-bg-secondary tw-border-b tw-pb-2 tw-px-3 tw-py-2\">" +
            "<div class=\"tw-flex-1\">Column Name</div>" +
            "<div class=\"tw-w-1/5\">Display Name</div>" +
            "<div class=\"tw-w-1/6\">Data Type</div>" +
            "<div class=\"tw-w-1/6\">Source</div>" +
            "<div class=\"tw-w-1/6\">Format</div>" +
            "<div class=\"tw-h-full tw-flex tw-items-center tw-justify-center tw-px-2\">" +
            "<svg class=\"tw-w-4 tw-h-4 hover:tw-text-danger tw-text-secondary tw-cursor-pointer tw-invisible\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\">" +
            DeleteIconPath +
            "</svg></div></div>";

        [Parameter]
        public SuperCaseView? CaseView { get; set; }

        /// <summary>
        /// Read only in OnInitializedAsync. Later changes to this parameter are not picked up,
        /// because the component keeps working on the list it captured then.
        /// </summary>
        [Parameter]
        public List<EnricmentColumnInfo> NewColumnList { get; set; } = new();

        /// <summary>
        /// Raised after every add attempt and every delete. It always passes the working list
        /// instance itself, not a copy.
        /// </summary>
        [Parameter]
        public EventCallback<List<EnricmentColumnInfo>> OnSubmit { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public bool SingleMode { get; set; } = false;

        /// <summary>
        /// Used here only to report a duplicate column name.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Working list. After initialization it is the same List instance the parent passed in, so
        /// Add and Remove here also change the parent's list.
        /// </summary>
        private List<EnricmentColumnInfo> CurrentColumnList { get; set; } = default!;

        /// <summary>
        /// Dropdown item sources. They are filled once in OnInitializedAsync and never rebuilt.
        /// </summary>
        public List<TypeEnum> ValidTypeEnums { get; private set; } = default!;
        public List<SourceEnum> ValidSourceEnums { get; private set; } = default!;
        public List<DisplayFormatEnum> ValidDisplayFormats { get; private set; } = default!;

        /// <summary>
        /// Form state. Each input or dropdown writes into one of these through its change callback.
        /// ClearCurrentColumnInfo sets the defaults: null name, empty display name, String, Case
        /// and Unknown.
        /// </summary>
        public string? CurrentColumnName { get; private set; }
        public string? CurrentColumnDisplayName { get; private set; }
        public TypeEnum CurrentColumnDataType { get; private set; }
        public SourceEnum CurrentColumnSourceType { get; private set; }
        public DisplayFormatEnum CurrentColumnDisplayFormat { get; private set; }

        /// <summary>
        /// True only for the short span inside ClearCurrentColumnInfo while the form inputs are
        /// taken out of the render tree.
        /// </summary>
        public bool ResetForm { get; private set; }

        /// <summary>
        /// Decides whether the dialog is rendered at all. The dialog's own IsDialogShown is always
        /// passed as true.
        /// </summary>
        public bool ShowForm { get; private set; }

        /// <summary>
        /// Falls back to an empty list when the parameter is null, fills the dropdown sources, then
        /// sets the form defaults.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            CurrentColumnList = NewColumnList ?? new List<EnricmentColumnInfo>();

            // The List constructor copies the items, so edits to ValidTypeEnums do not reach the
            // collection returned by GetValidDataTypes.
            ValidTypeEnums = new(OperatorPython.GetValidDataTypes());

            ValidSourceEnums = new(Enum.GetValues<SourceEnum>());

            ValidDisplayFormats = new(Enum.GetValues<DisplayFormatEnum>());
            // Unknown cannot be picked in the dropdown. It is hidden here and again through
            // HiddenItems when the form is built, yet it stays the reset value.
            ValidDisplayFormats.Remove(DisplayFormatEnum.Unknown);

            // Sets the defaults before any dialog is opened. The render toggling inside has no
            // visible effect yet, because ShowForm is still false.
            await ClearCurrentColumnInfo();
        }

        /// <summary>
        /// Builds a column from the form values and submits the list. Example: with "Total" already
        /// in the list, adding "Total" shows the error and leaves the list as it was. OnSubmit
        /// still fires with the unchanged list, the fields are reset and the dialog closes, so the
        /// typed values are discarded.
        /// </summary>
        private async Task AddNewColumn()
        {
            // Gives Exists and Add a target when the working list is null.
            CurrentColumnList ??= new();

            DisplayFormatEnum? displayFormatEnum = CurrentColumnDisplayFormat;

            // Unknown is the "nothing chosen" value. It is the form default, so it is stored as a
            // null format. The table then shows an empty Format cell.
            if (displayFormatEnum == DisplayFormatEnum.Unknown)
            {
                displayFormatEnum = null;
            }

            EnricmentColumnInfo columnInfo = new EnricmentColumnInfo(CurrentColumnName, CurrentColumnDataType, CurrentColumnSourceType, CurrentColumnDisplayName, displayFormatEnum);

            // Compares the new name with each stored ColumnName using ==. The null-conditional
            // keeps null entries in the list from throwing.
            if (!CurrentColumnList.Exists(x => x?.ColumnName == columnInfo.ColumnName))
            {
                CurrentColumnList.Add(columnInfo);
            }
            else
            {
                MessageService.ShowError("Duplicate column names are not allowed.", null);
            }

            // Passes the working list that was just changed, so the parent receives its own list
            // back with any new entry in it.
            await OnSubmit.InvokeAsync(CurrentColumnList);

            // Resetting before closing means the next OpenForm starts from the default values.
            await ClearCurrentColumnInfo();

            CloseForm();
        }

        /// <summary>
        /// Sets the defaults, then renders twice. First ResetForm is true, so BuildFormBody omits
        /// the input components and Blazor disposes them. Then it is false, so new instances are
        /// created from the reset values. The one-millisecond delays yield so each render can run
        /// before the flag flips; without them, both changes could be folded into one render and
        /// the old inputs kept.
        /// </summary>
        private async Task ClearCurrentColumnInfo()
        {
            CurrentColumnName = null;
            CurrentColumnDataType = TypeEnum.String;
            CurrentColumnDisplayName = string.Empty;
            CurrentColumnSourceType = SourceEnum.Case;
            CurrentColumnDisplayFormat = DisplayFormatEnum.Unknown;

            ResetForm = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            ResetForm = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes the first entry equal to the clicked item, then reports the list. OnSubmit is
        /// raised even when nothing was removed.
        /// </summary>
        private async Task DeleteColumnInfo(EnricmentColumnInfo columnInfo)
        {
            CurrentColumnList?.Remove(columnInfo);

            await OnSubmit.InvokeAsync(CurrentColumnList);
        }

        /// <summary>
        /// Hides the dialog without touching the form values. After Cancel, the next OpenForm
        /// therefore shows the values typed before.
        /// </summary>
        private void CloseForm()
        {
            ShowForm = false;
            StateHasChanged();
        }

        private void OpenForm()
        {
            ShowForm = true;
            StateHasChanged();
        }

        /// <summary>
        /// Renders the header bar with the add button, then the column table, then the dialog when
        /// ShowForm is set. Sequence numbers are fixed per call site, so every row in the loop
        /// reuses 15 to 49.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-justify-between");
            builder.AddMarkupContent(2, "<div>New Columns</div>\r\n    ");
            builder.OpenComponent<SuperButton>(3);
            builder.AddComponentParameter(4, "ButtonSize", ButtonSize.Small);
            builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenForm));
            // In SingleMode, adding is blocked once the list holds two or more entries.
            builder.AddComponentParameter(6, "Disabled", SingleMode && CurrentColumnList.Count > 1);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, "Add New Column Info")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-w-full tw-overflow-hidden tw-flex tw-flex-col tw-h-full tw-border  tw-rounded-lg");
            builder.AddMarkupContent(12, TableHeaderMarkup);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-w-full tw-overflow-auto tw-flex tw-flex-col tw-flex-1 tw-divide-y");

            // Null entries are skipped rather than rendered as empty rows.
            if (CurrentColumnList != null)
            {
                foreach (EnricmentColumnInfo columnItem in CurrentColumnList)
                {
                    if (columnItem == null)
                    {
                        continue;
                    }

                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-space-x-2 tw-w-full tw-font-Poppins tw-text-sm tw-py-1 tw-px-3");

                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "tw-flex-1");
                    builder.AddContent(19, columnItem.ColumnName);
                    builder.CloseElement();
                    builder.AddMarkupContent(20, "\r\n                        ");

                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tw-w-1/5");
                    builder.AddContent(23, columnItem.ColumnDisplayName);
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\r\n                        ");

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-w-1/6");
                    builder.AddContent(27, EnumExtensions.GetDisplayName(columnItem.DataType));
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "\r\n                        ");

                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tw-w-1/6");
                    builder.AddContent(31, EnumExtensions.GetDisplayName(columnItem.Source));
                    builder.CloseElement();
                    builder.AddMarkupContent(32, "\r\n                        ");

                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "tw-w-1/6");
                    DisplayFormatEnum? format = columnItem.Format;
                    builder.AddContent(35, format.HasValue ? EnumExtensions.GetDisplayName(format.Value) : null);
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\r\n                        ");

                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "tw-h-full tw-flex tw-items-center tw-justify-center tw-px-2");
                    builder.OpenElement(39, "svg");
                    // The foreach variable is fresh on each iteration, so each lambda deletes its
                    // own row's item rather than the last one.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteColumnInfo(columnItem)));
                    builder.AddAttribute(41, "class", "tw-w-4 tw-h-4 hover:tw-text-danger tw-text-secondary tw-cursor-pointer");
                    builder.AddAttribute(42, "fill", "currentColor");
                    builder.AddAttribute(43, "clip-rule", "evenodd");
                    builder.AddAttribute(44, "fill-rule", "evenodd");
                    builder.AddAttribute(45, "stroke-linejoin", "round");
                    builder.AddAttribute(46, "stroke-miterlimit", "2");
                    builder.AddAttribute(47, "viewBox", "0 0 24 24");
                    builder.AddAttribute(48, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddMarkupContent(49, DeleteIconPath);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();

            // The dialog is added to or removed from the tree by ShowForm alone. Closing it from
            // inside the dialog calls CloseForm.
            if (ShowForm)
            {
                builder.OpenComponent<SuperDialog>(50);
                builder.AddComponentParameter(51, "Width", "30%");
                builder.AddComponentParameter(52, "IsDialogShown", true);
                builder.AddComponentParameter(53, "HideCloseButton", true);
                builder.AddComponentParameter(54, "OnCloseDialog", EventCallback.Factory.Create(this, CloseForm));
                builder.AddAttribute(55, "Header", (RenderFragment)(header => header.AddMarkupContent(56, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-xl\">Column Information</div>")));
                // Body and Footer are method groups cast to RenderFragment, and each gets its own
                // builder. Their sequence numbers (58 to 98 and 100 to 112) therefore don't have
                // to follow on from this method's.
                builder.AddAttribute(57, "Body", (RenderFragment)BuildFormBody);
                builder.AddAttribute(99, "Footer", (RenderFragment)BuildFormFooter);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// When ResetForm is true, only the empty wrapper div is produced. This is what lets
        /// ClearCurrentColumnInfo drop the inputs and recreate them.
        /// </summary>
        private void BuildFormBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-2 tw-w-full");

            if (!ResetForm)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "tw-w-full");
                builder.OpenComponent<ValdetorSimpleInputText>(62);
                builder.AddComponentParameter(63, "LabelText", "Column");
                builder.AddComponentParameter(64, "Value", CurrentColumnName);
                // The callback sets the value directly. It is created with this component as
                // receiver, so the component re-renders after each change.
                builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentColumnName = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(66, "\r\n                    ");

                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "tw-w-full");
                builder.OpenComponent<ValdetorSimpleInputText>(69);
                builder.AddComponentParameter(70, "LabelText", "Display Name");
                builder.AddComponentParameter(71, "Value", CurrentColumnDisplayName);
                builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentColumnDisplayName = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(73, "\r\n                    ");

                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "tw-w-full");
                builder.OpenComponent<ValdetorDropdownEnumSingle<TypeEnum>>(76);
                // Only types returned by GetValidDataTypes are offered. The preselected String
                // comes from ClearCurrentColumnInfo.
                builder.AddComponentParameter(77, "Items", ValidTypeEnums);
                builder.AddComponentParameter(78, "LabelText", "Type");
                builder.AddComponentParameter(79, "SelectedItem", CurrentColumnDataType);
                builder.AddComponentParameter(80, "SelectedItemChanged", EventCallback.Factory.Create<TypeEnum>(this, value => CurrentColumnDataType = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n                    ");

                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "tw-w-full");
                builder.OpenComponent<ValdetorDropdownEnumSingle<SourceEnum>>(84);
                builder.AddComponentParameter(85, "Items", ValidSourceEnums);
                builder.AddComponentParameter(86, "LabelText", "Source Type");
                builder.AddComponentParameter(87, "SelectedItem", CurrentColumnSourceType);
                builder.AddComponentParameter(88, "SelectedItemChanged", EventCallback.Factory.Create<SourceEnum>(this, value => CurrentColumnSourceType = value));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(89, "\r\n                    ");

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "tw-w-full");
                builder.OpenComponent<ValdetorDropdownEnumSingle<DisplayFormatEnum>>(92);
                builder.AddComponentParameter(93, "Items", ValidDisplayFormats);
                builder.AddComponentParameter(94, "LabelText", "Format");
                // Nulls are allowed, but Unknown stays hidden in the list. The dropdown can show
                // an empty selection while the bound value remains Unknown.
                builder.AddComponentParameter(95, "AllowNulls", true);
                builder.AddComponentParameter(96, "HiddenItems", new List<DisplayFormatEnum> { DisplayFormatEnum.Unknown });
                builder.AddComponentParameter(97, "SelectedItem", CurrentColumnDisplayFormat);
                builder.AddComponentParameter(98, "SelectedItemChanged", EventCallback.Factory.Create<DisplayFormatEnum>(this, value => CurrentColumnDisplayFormat = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Cancel only closes the dialog. Add runs AddNewColumn, which submits the list, resets the
        /// fields and closes.
        /// </summary>
        private void BuildFormFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            builder.OpenComponent<SuperButton>(102);
            builder.AddComponentParameter(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseForm));
            builder.AddComponentParameter(104, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(105, "ButtonClassColor", "danger");
            builder.AddAttribute(106, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(107, "\r\n                    Cancel\r\n                ")));
            builder.CloseComponent();
            builder.AddMarkupContent(108, "\r\n                ");

            builder.OpenComponent<SuperButton>(109);
            builder.AddComponentParameter(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewColumn));
            builder.AddAttribute(111, "ChildContent", (RenderFragment)(content => content.AddContent(112, "Add")));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
