/*
 * Renders a modal editor for one dataset column. It shows the detected type read-only and lets the
 * user pick a desired type, which is locked for some column roles. It also lets the user edit a
 * date format and switch anonymization on. Edits are written by binders straight into the
 * ColumnInformation object the parent passed in, and Save hands that same object to
 * OnSaveColumnInformation before raising OnClose. Anonymization takes two steps: the toggle opens
 * a confirmation dialog, and only confirming flips IsAnonymize and raises OnAnonymizeColumn. Ready
 * is set after the first render and gates the toggle handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Extensions;
using valdetor.Shared.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    /// <summary>
    /// Blazor component built in code through BuildRenderTree rather than markup, so its layout is
    /// driven by sequence numbers and RenderFragment delegates.
    /// </summary>
    public class DatasetBuilderColumnEditor : ComponentBase
    {
        /// <summary>
        /// Shared CSS classes for both type selects and the date-format text input.
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public ColumnInfo ColumnInformation { get; set; }

        [Parameter]
        public EventCallback<ColumnInfo> OnSaveColumnInformation { get; set; }

        /// <summary>
        /// Carries the new anonymized flag and the column name, in that order.
        /// </summary>
        [Parameter]
        public EventCallback<(bool, string)> OnAnonymizeColumn { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        /// <summary>
        /// Role of the column in the dataset; values from CaseId through Resource lock the
        /// desired-type select.
        /// </summary>
        [Parameter]
        public DatasetColumnType DatasetColumnType { get; set; }

        /// <summary>
        /// Filled once in OnInitialized and reused as the option list for both selects.
        /// </summary>
        public List<TypeEnum> ColumnTypes { get; private set; }

        /// <summary>
        /// Local anonymization state; after a confirmation it can differ from
        /// ColumnInformation.Anonymized until the parent updates the column.
        /// </summary>
        public bool IsAnonymize { get; private set; }

        public bool AnonymizedConfirmationVisible { get; private set; }

        public bool Ready { get; private set; }

        protected override void OnInitialized()
        {
            // Five base types are always offered, and Boolean or DateTime are added only when
            // detection found that type. For example, a detected DateTime column gets six options
            // ending in DateTime, while a detected Number column gets just the five.
            ColumnTypes = new List<TypeEnum>
            {
                TypeEnum.String,
                TypeEnum.Number,
                TypeEnum.Currency,
                TypeEnum.Date,
                TypeEnum.Time
            };

            // ColumnInformation is dereferenced here, so the parent must supply it before the
            // component initializes.
            if (ColumnInformation.DetectedColumnType == TypeEnum.Boolean)
            {
                ColumnTypes.Add(TypeEnum.Boolean);
            }

            if (ColumnInformation.DetectedColumnType == TypeEnum.DateTime)
            {
                ColumnTypes.Add(TypeEnum.DateTime);
            }

            // Seeds the toggle from the column so an already anonymized column starts switched on.
            IsAnonymize = ColumnInformation.Anonymized;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // Set Ready to true after first render to avoid OnToggled being triggered prematurely.
            if (firstRender)
            {
                Ready = true;
            }
        }

        private void HandleAnonymizeColumnConfirmation()
        {
            // Returns early when anonymization is already on locally or on the column, which
            // leaves only the off-to-on path. It also returns before the first render has
            // completed.
            if (IsAnonymize || ColumnInformation.Anonymized || !Ready) return;

            AnonymizedConfirmationVisible = true;
        }

        private async Task HandleAnonymizeColumn()
        {
            AnonymizedConfirmationVisible = false;
            // The confirmation only opens while IsAnonymize is false, so in practice this flip
            // sets it to true.
            IsAnonymize = !IsAnonymize;

            // The parent receives the new flag and the column name; ColumnInformation.Anonymized
            // itself is not changed by this component.
            await OnAnonymizeColumn.InvokeAsync((IsAnonymize, ColumnInformation.ColumnName));
        }

        private void HandleCancelAnonymizeColumn()
        {
            // Restores the toggle state from the column, so a cancelled confirmation leaves the
            // switch showing the column's stored value.
            IsAnonymize = ColumnInformation.Anonymized;
            AnonymizedConfirmationVisible = false;
        }

        public async Task HandleSaveColumnInformation()
        {
            // The parent gets the edited object before the dialog is closed; the same instance the
            // binders have been mutating is passed back.
            await OnSaveColumnInformation.InvokeAsync(ColumnInformation);
            await OnClose.InvokeAsync(true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers from 0 to 90 are shared across this method and the Header, Body and
            // Footer fragments, each taking its own range. New elements should get unused literal
            // numbers so render diffing stays stable.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "550px");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            // Closing through the dialog's own close control raises OnClose without saving, but
            // binder edits have already been written into ColumnInformation.
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
            builder.AddAttribute(4, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(10, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(74, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();

            // The confirmation is rendered as a sibling after the main dialog, only while
            // AnonymizedConfirmationVisible is true.
            if (AnonymizedConfirmationVisible)
            {
                builder.OpenComponent<SuperConfirmationDialog>(83);
                // Closing this way only hides the dialog; IsAnonymize has not changed yet at this
                // point, so nothing needs restoring.
                builder.AddComponentParameter(84, "OnCloseDialog", EventCallback.Factory.Create(this, () => { AnonymizedConfirmationVisible = false; }));
                builder.AddComponentParameter(85, "OnCancelClick", EventCallback.Factory.Create(this, HandleCancelAnonymizeColumn));
                builder.AddComponentParameter(86, "OnConfirmClick", EventCallback.Factory.Create(this, HandleAnonymizeColumn));
                builder.AddComponentParameter(87, "IsDialogShown", true);
                builder.AddComponentParameter(88, "Title", L["Dataset.ColumnEditor.AnonymizeTitle"].Value);
                builder.AddComponentParameter(89, "Width", "450px");
                builder.AddComponentParameter(90, "Text", L["Dataset.ColumnEditor.AnonymizeConfirm"].Value);
                builder.CloseComponent();
            }
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-semibold tw-text-lg");
            builder.AddContent(7, L["Dataset.ColumnEditor.Title"].Value);
            builder.AddContent(8, " - ");
            builder.AddContent(9, ColumnInformation.ColumnName);
            builder.CloseElement();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-space-y-3");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-space-x-8 tw-items-center");
            // The anonymization toggle appears only when the desired type is String or Currency.
            // Choosing another desired type re-renders the body and removes it.
            if (ColumnInformation.DesiredColumnType == TypeEnum.String || ColumnInformation.DesiredColumnType == TypeEnum.Currency)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-space-y-2");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext active");
                builder.AddContent(19, L["Dataset.ColumnEditor.Anonymized"].Value);
                builder.CloseElement();
                builder.OpenComponent<SuperToggle>(21);
                builder.AddComponentParameter(22, "ToggleState", IsAnonymize);
                // The toggled bool is ignored; HandleAnonymizeColumnConfirmation decides from
                // component state alone whether to show the confirmation.
                builder.AddComponentParameter(23, "OnToggled", EventCallback.Factory.Create<bool>(this, HandleAnonymizeColumnConfirmation));
                // Once anonymization is on, the toggle is disabled, so it cannot be switched back
                // off from here.
                builder.AddComponentParameter(24, "Disabled", IsAnonymize);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
            builder.AddContent(30, L["Dataset.ColumnEditor.DetectedColumnType"].Value);
            builder.CloseElement();
            // This select is disabled, so it only displays the detected type and the user cannot
            // trigger its binder.
            builder.OpenElement(32, "select");
            builder.AddAttribute(33, "disabled");
            builder.AddAttribute(34, "class", InputClass);
            builder.AddAttribute(35, "value", BindConverter.FormatValue(ColumnInformation.DetectedColumnType));
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder<TypeEnum>(this, value => ColumnInformation.DetectedColumnType = value, ColumnInformation.DetectedColumnType));
            builder.SetUpdatesAttributeName("value");
            foreach (TypeEnum columnType in ColumnTypes)
            {
                builder.OpenElement(37, "option");
                builder.AddAttribute(38, "disabled");
                builder.AddAttribute(39, "value", columnType);
                builder.AddContent(40, columnType);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-flex tw-flex-col tw-space-y-2");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
            builder.AddContent(46, L["Dataset.ColumnEditor.DesiredColumnType"].Value);
            builder.CloseElement();
            // The range test depends on the declaration order of DatasetColumnType. Reordering
            // that enum changes which column roles get the locked select.
            if (DatasetColumnType is >= DatasetColumnType.CaseId and <= DatasetColumnType.Resource)
            {
                builder.OpenElement(47, "select");
                builder.AddAttribute(48, "disabled");
                builder.AddAttribute(49, "class", InputClass);
                builder.AddAttribute(50, "value", BindConverter.FormatValue(ColumnInformation.DesiredColumnType));
                builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder<TypeEnum>(this, value => ColumnInformation.DesiredColumnType = value, ColumnInformation.DesiredColumnType));
                builder.SetUpdatesAttributeName("value");
                foreach (TypeEnum columnType in ColumnTypes)
                {
                    builder.OpenElement(52, "option");
                    builder.AddAttribute(53, "disabled");
                    // Every option in this locked select carries the current desired type and its
                    // GetEnumName text rather than the loop item, so the disabled select always
                    // shows that one value.
                    builder.AddAttribute(54, "value", ColumnInformation.DesiredColumnType);
                    builder.AddContent(55, ColumnInformation.DesiredColumnType.GetEnumName());
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Editable select for the remaining column roles. Picking a type writes
                // DesiredColumnType through the binder, and the re-render may show or hide the
                // toggle and the format input.
                builder.OpenElement(56, "select");
                builder.AddAttribute(57, "class", InputClass);
                builder.AddAttribute(58, "value", BindConverter.FormatValue(ColumnInformation.DesiredColumnType));
                builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder<TypeEnum>(this, value => ColumnInformation.DesiredColumnType = value, ColumnInformation.DesiredColumnType));
                builder.SetUpdatesAttributeName("value");
                foreach (TypeEnum columnType in ColumnTypes)
                {
                    builder.OpenElement(60, "option");
                    builder.AddAttribute(61, "value", columnType);
                    builder.AddContent(62, columnType);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The format input is shown only for the Date type. ColumnFormat keeps its value if
            // the type later changes away from Date.
            if (ColumnInformation.DesiredColumnType == TypeEnum.Date)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "tw-flex tw-flex-col tw-space-y-2");
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
                builder.AddContent(67, L["Dataset.ColumnEditor.ColumnFormat"].Value);
                builder.CloseElement();
                builder.OpenElement(69, "input");
                builder.AddAttribute(70, "type", "text");
                builder.AddAttribute(71, "class", InputClass);
                builder.AddAttribute(72, "value", BindConverter.FormatValue(ColumnInformation.ColumnFormat));
                // String binder with no type argument, so the typed text is stored in ColumnFormat
                // as-is when the input's change event fires.
                builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, value => ColumnInformation.ColumnFormat = value, ColumnInformation.ColumnFormat));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "tw-flex tw-justify-end tw-space-x-2 tw-w-full");
            builder.OpenComponent<SuperButton>(77);
            builder.AddComponentParameter(78, "ButtonType", ButtonType.Primary);
            // Save wires HandleSaveColumnInformation to SuperButton's onclick parameter; the mouse
            // event arguments are not used.
            builder.AddComponentParameter(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveColumnInformation));
            // The button label is built in its own RenderFragment with sequence numbers 81 and 82,
            // separate from the footer's builder.
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(81, "span");
                content.AddContent(82, L["Action.Save"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
