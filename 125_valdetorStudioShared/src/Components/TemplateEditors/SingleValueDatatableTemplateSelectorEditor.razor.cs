/*
 * Edits a block template for a single-value selector that reads one cell from a calculator block's
 * output tables, and shows a live preview of that value. OnInitialized copies the template's
 * title, description and default flag and its two JSON settings blobs into fields, builds the
 * preview value with SelectorSingleValueFromLabel, and derives the allowed panel types and formats
 * from that value's runtime type. BuildRenderTree binds the form inputs to those fields.
 * ValueSelected recomputes the preview after a new cell is chosen. UpdateTemplate writes the
 * edited fields back into Template and raises OnUpdateTemplate.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Shared.Helpers;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.TemplateEditors;

public class SingleValueDatatableTemplateSelectorEditor : ComponentBase
{
    #region EditData Injection

    [Parameter]
    public DashboardBlock DashboardBlock { get; set; }

    [Parameter]
    public DatabaseRepository.Models.TblBlockTemplate Template { get; set; }

    [Parameter]
    public EventCallback<DatabaseRepository.Models.TblBlockTemplate> OnUpdateTemplate { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    #endregion

    #region Injection

    [Inject]
    private Microsoft.Extensions.Logging.ILogger<SingleValueDatatableTemplateSelectorEditor> Log { get; set; }

    [Inject]
    public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }
    #endregion

    #region Template Field Properties

    public string TemplateTitle { get; set; }
    public string TemplateDescription { get; set; }
    public Dictionary<string, object> FormatSettings { get; private set; }
    public string TemplateDefaultPanelType { get; set; }
    public string TemplateDefaultFormat { get; set; }
    #endregion

    #region Component Properties

    public Dictionary<string, string> PreviewFormats { get; private set; }
    public DashboardPanelBase[] DashboardPanelTypes { get; private set; }

    public string[] ColumnList { get; set; }
    public Dictionary<string, object> BlockSettings { get; private set; }

    public DataTable[] DataTables { get; set; }
    public DataTable SelectedDatatable { get; private set; }

    public valdetor.Engine.Blocks.CalculatorBlock ParentBlock { get; set; }

    public int TableIndex { get; set; }
    public string LabelColumnName { get; set; }

    public string LabelName { get; private set; }
    public string ValueName { get; private set; }
    public string ValueColumnName { get; private set; }
    public Object SelectedOutput { get; set; }

    public bool SelectedByDefault { get; set; }
    #endregion

    #region Component Lifecycle Methods
    protected override void OnInitialized()
    {
        // DashboardBlock.ParentBlock must be a CalculatorBlock. Otherwise the `as` cast yields
        // null and the OutputData access below throws.
        ParentBlock = DashboardBlock.ParentBlock as valdetor.Engine.Blocks.CalculatorBlock;
        TemplateTitle = Template.BlockTitle;
        TemplateDescription = Template.BlockDescription;
        SelectedByDefault = Template.SelectedByDefault;
        // Newtonsoft turns JSON strings into string values and JSON numbers into long values in
        // this dictionary. That is why the Set* methods below only pick up settings stored as
        // strings.
        FormatSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(Template.FormatSettings);
        BlockSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(Template.BlockSettings);

        // With no output tables, DataTables and SelectedDatatable stay null, and the table reset
        // at the end of this method is skipped.
        if (ParentBlock.OutputData.TableCount > 0)
        {
            DataTables = ParentBlock.OutputData.Tables;
            SelectedDatatable = ParentBlock.OutputData.GetFirstTable();
        }

        // The order matters. The Set* calls fill the fields that SetOutput passes to the selector,
        // and SetOutput must run before GetValidPanelTypes and GetValidFormats, which both depend
        // on SelectedOutput.
        SetFormatText();
        SetDefaultPanelType();

        SetTableIndex();
        SetLabelColumnName();
        SetValueColumnName();
        SetLabelName();
        SetValueName();
        SetOutput();

        GetValidPanelTypes();
        GetValidFormats();

        // When a table exists, DataTablesChanged runs with the stored index. It clears the label
        // and value fields and SelectedOutput, and fills ColumnList. The panel types and formats
        // computed above keep their earlier values.
        if (SelectedDatatable != null)
        {
            DataTablesChanged(new ChangeEventArgs { Value = TableIndex });
        }
    }

    /// <summary>
    /// Builds a selector from the current table index, label column, label name and value column.
    /// Its OutputValue for ParentBlock becomes the preview value used by the format and panel-type
    /// lookups.
    /// </summary>
    private void SetOutput()
    {
        var selector = new SelectorSingleValueFromLabel()
        {
            TableIndex = TableIndex,
            LabelColumnName = LabelColumnName,
            LabelName = LabelName,
            ValueColumnName = ValueColumnName
        };

        SelectedOutput = selector.Select(ParentBlock).OutputValue;
    }

    private void SetFormatText()
    {
        if (FormatSettings.TryGetValue("FormatText", out var formatText))
        {
            // A stored value that is not a string sets TemplateDefaultFormat to null rather than
            // leaving it unchanged.
            TemplateDefaultFormat = formatText as string;
        }
    }

    private void SetDefaultPanelType()
    {
        if (FormatSettings.TryGetValue("DefaultPanelType", out var defaultPanelType))
        {
            TemplateDefaultPanelType = defaultPanelType as string;
        }
    }

    private void SetTableIndex()
    {
        // TableIndex changes only when the setting is a numeric string. For example, "2" sets it
        // to 2, but a JSON number 2 arrives as a long, `as string` gives null, and TableIndex
        // keeps its default of 0.
        if (BlockSettings.TryGetValue("TableIndex", out var tableIndex) && int.TryParse(tableIndex as string, out var index))
        {
            TableIndex = index;
        }
    }

    private void SetLabelColumnName()
    {
        if (BlockSettings.TryGetValue("LabelColumnName", out var labelColumnName))
        {
            LabelColumnName = labelColumnName as string;
        }
    }

    private void SetValueColumnName()
    {
        if (BlockSettings.TryGetValue("ValueColumnName", out var valueColumnName))
        {
            ValueColumnName = valueColumnName as string;
        }
    }

    private void SetLabelName()
    {
        if (BlockSettings.TryGetValue("LabelName", out var labelName))
        {
            LabelName = labelName as string;
        }
    }

    private void SetValueName()
    {
        if (BlockSettings.TryGetValue("ValueName", out var valueName))
        {
            ValueName = valueName as string;
        }
    }

    private void GetValidPanelTypes()
    {
        try
        {
            // The dynamic cast makes GetValidPanels overload resolution happen at runtime on
            // SelectedOutput's actual type. If the result is not a DashboardPanelBase array, the
            // `as` cast leaves null, which hides the panel-type select.
            DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels((dynamic)SelectedOutput) as DashboardPanelBase[];
        }
        catch (Exception error)
        {
            // Any failure is logged with the class and method name and shown to the user, and
            // DashboardPanelTypes keeps its previous value.
            Log.LogError(error, $"{this.GetType().Name}::{MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(error);
        }
    }


    private void GetValidFormats()
    {
        // A null preview value passes a null type to the format helper.
        var dataType = SelectedOutput?.GetType();
        PreviewFormats = GetFormatHelper.GetValidFormats(dataType);
    }

    #endregion

    #region Methods
    /// <summary>
    /// Switches the selected table from a select change event. Every selection that depended on the
    /// old table is cleared first.
    /// </summary>
    public void DataTablesChanged(ChangeEventArgs args)
    {
        ColumnList = null;
        ValueColumnName = null;
        LabelColumnName = null;
        LabelName = null;
        ValueColumnName = null;
        SelectedOutput = null;

        // args.Value must be the text of a valid array index. A non-numeric or out-of-range value
        // throws here. For example, "1" selects DataTables[1].
        SelectedDatatable = DataTables[int.Parse(args.Value.ToString())];
        // Array.IndexOf returns the first matching position, so TableIndex equals the parsed index
        // unless the same DataTable instance also appears earlier in the array.
        TableIndex = Array.IndexOf(DataTables, SelectedDatatable);
        // ColumnList holds the columns the selector accepts as label columns for the new table.
        ColumnList = SelectorSingleValueFromLabel.GetValidLabelColumnNames(SelectedDatatable);
    }

    /// <summary>
    /// The tuple carries the label column, the label name and the value column. Its fourth element
    /// is not read.
    /// </summary>
    private void ValueSelected((string, string, string, Object) selectorData)
    {
        LabelColumnName = selectorData.Item1;
        LabelName = selectorData.Item2;
        ValueColumnName = selectorData.Item3;
        // The title is rebuilt from the choice. For example, LabelName "Revenue" with
        // ValueColumnName "Total" gives "Revenue Total".
        TemplateTitle = LabelName + " " + ValueColumnName;
        // The preview value is recomputed first, because the format and panel-type lists are
        // derived from its type.
        SetOutput();
        GetValidFormats();
        GetValidPanelTypes();

    }

    /// <summary>
    /// Copies the form state back into Template and hands it to the parent through
    /// OnUpdateTemplate.
    /// </summary>
    public async Task UpdateTemplate()
    {
        // Only keys already present in the stored format settings are written. A template whose
        // JSON lacks "FormatText" or "DefaultPanelType" does not gain that key here.
        foreach (var key in FormatSettings.Keys)
        {
            switch (key)
            {
                case "FormatText":
                    // FormatText is always overwritten, even with null or an empty string.
                    FormatSettings[key] = TemplateDefaultFormat;
                    break;
                case "DefaultPanelType":
                    // An empty panel-type choice keeps the stored default panel type.
                    if (!string.IsNullOrEmpty(TemplateDefaultPanelType))
                    {
                        FormatSettings[key] = TemplateDefaultPanelType;
                    }
                    break;
                default:
                    break;
            }
        }
        Template.FormatSettings = JsonConvert.SerializeObject(FormatSettings);
        // An empty title keeps the existing BlockTitle, whereas the description and the default
        // flag are always overwritten.
        if (!string.IsNullOrEmpty(TemplateTitle))
        {
            Template.BlockTitle = TemplateTitle;
        }
        Template.BlockDescription = TemplateDescription;
        Template.SelectedByDefault = SelectedByDefault;
        await OnUpdateTemplate.InvokeAsync(Template);
    }

    /// <summary>
    /// Formats the preview value for one format option and returns an empty string for null.
    /// </summary>
    private string GetFormattedPreviewValue(dynamic value, string formatKey)
    {
        if (value == null)
        {
            return string.Empty;
        }

        string formattedValue;
        // tenantId is null when no ApplicationState is cascaded.
        var tenantId = ApplicationState?.GetCurrentTenantId();

        // Decimal, double and float values are cast to their concrete type so that the
        // tenant-aware overload is used. Every other type goes through the overload without a
        // tenant, resolved at runtime from the dynamic value.
        switch (((object)value).GetType())
        {
            case Type t when (t == typeof(decimal)):
                formattedValue = GetFormatHelper.GetFormattedValue((decimal)value, formatKey, tenantId);
                break;
            case Type t when (t == typeof(double)):
                formattedValue = GetFormatHelper.GetFormattedValue((double)value, formatKey, tenantId);
                break;
            case Type t when (t == typeof(float)):
                formattedValue = GetFormatHelper.GetFormattedValue((float)value, formatKey, tenantId);
                break;
            default:
                formattedValue = GetFormatHelper.GetFormattedValue(value, formatKey);
                break;
        }

        return formattedValue;
    }

    #endregion

    #region Markup

    /// <summary>
    /// Shared Tailwind classes for the text inputs, the textarea and the selects.
    /// </summary>
    private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";
    /// <summary>
    /// Shared classes for most field labels. The description label uses its own class list.
    /// </summary>
    private const string LabelCssClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary";

    /// <summary>
    /// Hand-built render tree. Each sequence number is fixed per source location so Blazor can diff
    /// renders. The binders pair a value attribute with an onchange callback, and
    /// SetUpdatesAttributeName tells the renderer that the change event updates "value".
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-full");

        // Title
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-group tw-w-full");
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "class", LabelCssClass);
        builder.AddAttribute(6, "for", "templateTitle");
        builder.AddContent(7, L["Template.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n        ");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "id", "templateTitle");
        builder.AddAttribute(11, "class", InputCssClass);
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "placeholder", L["Template.EnterTextHere"].Value);
        builder.AddAttribute(14, "value", BindConverter.FormatValue(TemplateTitle));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateTitle = value, TemplateTitle));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        // Description
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tw-mb-6");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "tw-flex tw-h-5/6");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-w-full");
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
        builder.AddAttribute(25, "for", "templateDescription");
        builder.AddContent(26, L["Template.Description"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n                ");
        builder.OpenElement(28, "textarea");
        builder.AddAttribute(29, "type", "text");
        builder.AddAttribute(30, "class", InputCssClass);
        builder.AddAttribute(31, "id", "templateDescription");
        builder.AddAttribute(32, "placeholder", L["Template.EnterDescription"].Value);
        builder.AddAttribute(33, "rows", "6");
        builder.AddAttribute(34, "value", BindConverter.FormatValue(TemplateDescription));
        builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDescription = value, TemplateDescription));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(36, "\r\n    ");

        // Added to dashboard by default
        builder.OpenElement(37, "div");
        // The two checkbox branches differ only in the `checked` attribute. They use separate
        // sequence ranges, 38–51 and 52–64, so the diff treats them as distinct subtrees when
        // SelectedByDefault flips.
        if (SelectedByDefault)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "form-check");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "checkbox");
            builder.AddAttribute(42, "class", "form-check-input");
            builder.AddAttribute(43, "id", "selectedDefault");
            // Without a value argument, this adds a valueless `checked` attribute, so the box
            // renders ticked when SelectedByDefault is true.
            builder.AddAttribute(44, "checked");
            builder.AddAttribute(45, "value", BindConverter.FormatValue(SelectedByDefault));
            // The binder converts the posted change value to bool and stores it in
            // SelectedByDefault, which UpdateTemplate later saves.
            builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, value => SelectedByDefault = value, SelectedByDefault));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n                ");
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", "form-check-label " + LabelCssClass);
            builder.AddAttribute(50, "for", "selectedDefault");
            builder.AddContent(51, L["Template.AddToDashboardByDefault"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "form-check");
            builder.OpenElement(54, "input");
            builder.AddAttribute(55, "type", "checkbox");
            builder.AddAttribute(56, "class", "form-check-input");
            builder.AddAttribute(57, "id", "selectedDefault");
            builder.AddAttribute(58, "value", BindConverter.FormatValue(SelectedByDefault));
            builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, value => SelectedByDefault = value, SelectedByDefault));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n                ");
            builder.OpenElement(61, "label");
            builder.AddAttribute(62, "class", "form-check-label " + LabelCssClass);
            builder.AddAttribute(63, "for", "selectedDefault");
            builder.AddContent(64, L["Template.AddToDashboardByDefault"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Panel types
        if (DashboardPanelTypes != null)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "form-group tw-w-full");
            builder.OpenElement(67, "label");
            builder.AddAttribute(68, "class", LabelCssClass);
            builder.AddAttribute(69, "for", "panelTypes");
            builder.AddContent(70, L["Template.PanelTypes"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n            ");
            builder.OpenElement(72, "select");
            builder.AddAttribute(73, "id", "panelTypes");
            builder.AddAttribute(74, "class", InputCssClass);
            builder.AddAttribute(75, "value", BindConverter.FormatValue(TemplateDefaultPanelType));
            builder.AddAttribute(76, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDefaultPanelType = value, TemplateDefaultPanelType));
            builder.SetUpdatesAttributeName("value");
            foreach (var panelType in DashboardPanelTypes)
            {
                builder.OpenElement(77, "option");
                // Each option's value is the runtime class name of the panel. Choosing one stores
                // that name in TemplateDefaultPanelType, which UpdateTemplate saves as
                // "DefaultPanelType".
                builder.AddAttribute(78, "value", panelType.GetType().Name);
                builder.AddContent(79, panelType.GetPanelTypeDisplayName());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Formats
        if (PreviewFormats != null)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "form-group tw-w-full");
            builder.OpenElement(82, "label");
            builder.AddAttribute(83, "class", LabelCssClass);
            builder.AddAttribute(84, "for", "panelTypes");
            builder.AddContent(85, L["Template.Format"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n            ");
            builder.OpenElement(87, "select");
            builder.AddAttribute(88, "id", "formatSelector");
            builder.AddAttribute(89, "class", InputCssClass);
            builder.AddAttribute(90, "value", BindConverter.FormatValue(TemplateDefaultFormat));
            builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, value => TemplateDefaultFormat = value, TemplateDefaultFormat));
            builder.SetUpdatesAttributeName("value");
            // Each option's value is the format key. Its text is the preview value rendered in
            // that format, followed by " | " and the dictionary's value for the key. With a null
            // preview value, the text starts with an empty string.
            foreach (var format in PreviewFormats)
            {
                builder.OpenElement(92, "option");
                builder.AddAttribute(93, "value", format.Key);
                // This calls GetFormattedPreviewValue once per format on every render.
                builder.AddContent(94, $"{GetFormattedPreviewValue(SelectedOutput, format.Key)} | {format.Value}");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    #endregion
}
