/*
 * Shows the triggers of the current action in a sortable grid and lets the user add, edit and
 * remove them through two dialogs. On initialization the component copies the action's triggers
 * into a working list. Every change goes to that list, and GetData hands it back to the caller.
 * Adding runs in three steps: the add icon opens the trigger selector, the chosen view mapper is
 * stored, and the trigger dialog opens empty. Editing looks the mapper up from the trigger's type
 * and opens the same dialog with the trigger. The dialog's submit appends the result if the list
 * doesn't already hold it, then closes. The time-of-day column rebuilds a scheduler from each
 * trigger's settings and formats its time in the tenant's culture.
 */
using System.Globalization;
using System.Linq.Expressions;
using valdetor.ActionViews.Triggers;
using valdetor.AutomatedActions.Models;
using valdetor.Engine.Scheduler;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Actions.Components;

public class ActionsTriggerComponent : BaseActionComponent
{
    /// <summary>
    /// SVG path markup for the add icon, inserted raw into an svg element by AddMarkupContent, so
    /// it must stay valid SVG child markup.
    /// </summary>
    private const string AddIconPath = "<path fill-rule=\"evenodd\" d=\"M12 2.25c-5.385 0-9.75 4.365-9.75 9.75s4.365 9.75 9.75 9.75 9.75-4.365 9.75-9.75S17.385 2.25 12 2.25zM12.75 9a.75.75 0 00-1.5 0v2.25H9a.75.75 0 000 1.5h2.25V15a.75.75 0 001.5 0v-2.25H15a.75.75 0 000-1.5h-2.25V9z\" clip-rule=\"evenodd\"></path>";

    private const string EditIconPath = "<path d=\"M21.731 2.269a2.625 2.625 0 00-3.712 0l-1.157 1.157 3.712 3.712 1.157-1.157a2.625 2.625 0 000-3.712zM19.513 8.199l-3.712-3.712-8.4 8.4a5.25 5.25 0 00-1.32 2.214l-.8 2.685a.75.75 0 00.933.933l2.685-.8a5.25 5.25 0 002.214-1.32l8.4-8.4z\"></path>\r\n                                <path d=\"M5.25 5.25a3 3 0 00-3 3v10.5a3 3 0 003 3h10.5a3 3 0 003-3V13.5a.75.75 0 00-1.5 0v5.25a1.5 1.5 0 01-1.5 1.5H5.25a1.5 1.5 0 01-1.5-1.5V8.25a1.5 1.5 0 011.5-1.5h5.25a.75.75 0 000-1.5H5.25z\"></path>";

    private const string RemoveIconPath = "<path fill-rule=\"evenodd\" d=\"M16.5 4.478v.227a48.816 48.816 0 013.878.512.75.75 0 11-.256 1.478l-.209-.035-1.005 13.07a3 3 0 01-2.991 2.77H8.084a3 3 0 01-2.991-2.77L4.087 6.66l-.209.035a.75.75 0 01-.256-1.478A48.567 48.567 0 017.5 4.705v-.227c0-1.564 1.213-2.9 2.816-2.951a52.662 52.662 0 013.369 0c1.603.051 2.815 1.387 2.815 2.951zm-6.136-1.452a51.196 51.196 0 013.273 0C14.39 3.05 15 3.684 15 4.478v.113a49.488 49.488 0 00-6 0v-.113c0-.794.609-1.428 1.364-1.452zm-.355 5.945a.75.75 0 10-1.5.058l.347 9a.75.75 0 101.499-.058l-.346-9zm5.48.058a.75.75 0 10-1.498-.058l-.347 9a.75.75 0 001.5.058l.345-9z\" clip-rule=\"evenodd\"></path>";

    /// <summary>
    /// Gets or sets the localization service for retrieving localized strings from shared resources.
    /// Automatically injected by the Blazor dependency injection container.
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Working copy of the action's triggers that the grid displays and the add and remove handlers
    /// change. It is null when there was no action at initialization.
    /// </summary>
    public List<ActionTriggerDto>? TriggerData { get; private set; }

    /// <summary>
    /// Trigger handed to the dialog. Null means the dialog creates a new trigger; otherwise it
    /// edits this instance.
    /// </summary>
    public ActionTriggerDto? CurrentActionTrigger { get; private set; }

    public bool ActionTriggerDialogVisible { get; set; }

    /// <summary>
    /// Mapper passed to the trigger dialog. It comes from the selector when adding, or from
    /// ViewFactory by trigger type when editing.
    /// </summary>
    public ValdetorActionTriggerViewMapper? CurrentMapper { get; private set; }

    /// <summary>
    /// Only the selector's own OnClose lambda in BuildRenderTree sets this back to false.
    /// </summary>
    public bool ActionTriggerSelectorDialogVisible { get; private set; }

    [Inject]
    public ValdetorActionTriggerViewFactory ViewFactory { get; private set; }

    protected override void OnInitialized()
    {
        // ToList builds a new list, so adds and removes here do not change Action.ActionTriggers
        // directly. If Action is null, TriggerData stays null and the grid gets no items.
        TriggerData = Action?.ActionTriggers.ToList();
    }

    private void ShowAddActionTriggerDialog()
    {
        // Clears any trigger left from an earlier edit so the dialog opens blank. CurrentMapper is
        // kept because HandleViewSelection has just set it.
        CurrentActionTrigger = null;
        ActionTriggerDialogVisible = true;
        StateHasChanged();
    }

    private void ShowEditActionTriggerDialog(ActionTriggerDto actionTrigger)
    {
        CurrentActionTrigger = actionTrigger;
        // The mapper key is the enum member's name, so a DailyScheduler trigger is looked up as
        // "DailyScheduler".
        CurrentMapper = ViewFactory?.GetMapper(CurrentActionTrigger.ActionTriggerType.ToString());
        ActionTriggerDialogVisible = true;
        StateHasChanged();
    }

    private void CloseDialog()
    {
        CurrentActionTrigger = null;
        ActionTriggerDialogVisible = false;
        StateHasChanged();
    }

    private void RemoveActionTrigger(ActionTriggerDto actionTrigger)
    {
        // List.Remove deletes only the first element equal to the argument and does nothing when
        // the list is null or lacks it.
        TriggerData?.Remove(actionTrigger);
        StateHasChanged();
    }

    private void HandleAddTrigger(ActionTriggerDto actionTrigger)
    {
        try
        {
            // The comparison is true only when the list exists and lacks the trigger. An edited
            // trigger that is already in the list is not added twice. When TriggerData is null,
            // null == false is false, so nothing is added and no exception follows.
            if (TriggerData?.Contains(actionTrigger) == false)
            {
                TriggerData.Add(actionTrigger);
            }

            CloseDialog();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // The dialog is closed before the error is shown, so a failed submit never leaves it
            // open.
            CloseDialog();

            MessageService?.ShowError("Unable to modify action.", ex);
        }
    }

    public List<ActionTriggerDto> GetData()
    {
        // Returns the live list, not a copy, and it is null when the component started without an
        // action.
        return TriggerData!;
    }

    /// <summary>
    /// Called when the selector reports a chosen view. It stores the mapper before opening the add
    /// dialog, which reads CurrentMapper.
    /// </summary>
    private void HandleViewSelection(ValdetorActionTriggerViewMapper viewMapper)
    {
        CurrentMapper = viewMapper;
        ShowAddActionTriggerDialog();
    }

    private void ShowActionTriggerSelectionDialog()
    {
        ActionTriggerSelectorDialogVisible = true;
        StateHasChanged();
    }

    /// <summary>
    /// Only daily and monthly scheduler triggers have a time of day. Every other type, a null
    /// trigger, blank settings, or any exception from loading settings gives an empty string, so
    /// one bad row cannot break the grid's rendering.
    /// </summary>
    private string GetTimeOfDay(ActionTriggerDto? trigger)
    {
        try
        {
            if (trigger != null)
            {
                switch (trigger.ActionTriggerType)
                {
                    case ActionTriggerType.DailyScheduler:
                        // A fresh scheduler per call, used only to parse the stored settings
                        // string and read TimeOfDay.
                        var daily = new DailyScheduler();
                        if (!string.IsNullOrWhiteSpace(trigger.Settings))
                        {
                            daily.LoadSettings(trigger.Settings);
                            return FormatTime(daily.TimeOfDay);
                        }
                        break;
                    case ActionTriggerType.MonthlyScheduler:
                        var monthly = new MonthlyScheduler();
                        if (!string.IsNullOrWhiteSpace(trigger.Settings))
                        {
                            monthly.LoadSettings(trigger.Settings);
                            return FormatTime(monthly.TimeOfDay);
                        }
                        break;
                    default:
                        return string.Empty;
                }
            }

            return string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private string FormatTime(TimeOnly timeOnly)
    {
        var tenantId = ApplicationState?.GetCurrentTenantId();
        // The culture comes from the tenant's date-time format code, with en-US when no tenant id
        // is available.
        var culture = CultureInfo.GetCultureInfo(tenantId.HasValue ? valdetor.Shared.Helpers.GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value) : "en-US");
        // "T" is the culture's long time pattern: 14:30 in en-US becomes "2:30:00 PM".
        return timeOnly.ToString("T", culture);
    }

    /// <summary>
    /// Builds the markup by hand. Blazor diffs the output by the sequence numbers, so each call
    /// site needs a fixed number that is unique within its builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-space-y-8 tw-w-full tw-h-full tw-px-8 tw-mx-auto tw-overflow-y-auto");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex-col tw-space-y-8 tw-w-full tw-overflow-y-auto");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-space-y-3");

        // Header with title and add button
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-w-full tw-items-center tw-justify-between tw-flex");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-font-Poppins tw-text-headertext tw-text-xl tw-font-bold");
        builder.AddContent(10, L["Actions.ActionTrigger"].Value);
        builder.CloseElement();

        builder.OpenElement(12, "svg");
        // Clicking the add icon opens the trigger type selector first, not the trigger dialog.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowActionTriggerSelectionDialog));
        builder.AddAttribute(14, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(15, "viewBox", "0 0 24 24");
        builder.AddAttribute(16, "fill", "currentColor");
        builder.AddAttribute(17, "class", "tw-w-10 tw-h-10 tw-text-primary tw-cursor-pointer");
        builder.AddMarkupContent(18, AddIconPath);
        builder.CloseElement();

        builder.CloseElement();

        // Trigger grid
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tw-w-full tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-hidden");

        builder.OpenComponent<SuperDataGrid<ActionTriggerDto>>(22);
        // The list is passed by reference, so the grid sees adds and removes on the next render.
        builder.AddComponentParameter(23, "Items", (ICollection<ActionTriggerDto>?)TriggerData);
        builder.AddComponentParameter(24, "GridSelectionMode", ESuperDataGridSelectionMode.None);
        builder.AddComponentParameter(25, "GridDataType", ESuperDataGridType.Object);
        builder.AddComponentParameter(26, "AllowSorting", true);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)BuildGridColumns);
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The dialog is in the render tree only while visible, so closing it removes the component
        // and reopening it starts a new one.
        if (ActionTriggerDialogVisible)
        {
            builder.OpenComponent<ActionsTriggerDialog>(66);
            builder.AddComponentParameter(67, "ActionTrigger", CurrentActionTrigger);
            // CloseDialog takes no argument, so the trigger carried by OnClose is ignored.
            builder.AddComponentParameter(68, "OnClose", EventCallback.Factory.Create<ActionTriggerDto>(this, CloseDialog));
            builder.AddComponentParameter(69, "CurrentMapper", CurrentMapper);
            builder.AddComponentParameter(70, "EditMode", EditMode);
            builder.AddComponentParameter(71, "OnSubmit", EventCallback.Factory.Create<ActionTriggerDto>(this, HandleAddTrigger));
            builder.CloseComponent();
        }

        if (ActionTriggerSelectorDialogVisible)
        {
            builder.OpenComponent<ActionTriggerSelector>(72);
            // Only hides the selector. An EventCallback created with this component as receiver
            // re-renders it after the lambda runs.
            builder.AddComponentParameter(73, "OnClose", EventCallback.Factory.Create(this, () => { ActionTriggerSelectorDialogVisible = false; }));
            builder.AddComponentParameter(74, "OnViewSelected", EventCallback.Factory.Create<ValdetorActionTriggerViewMapper>(this, HandleViewSelection));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Defines five columns: type, computed time of day, start date, frequency without a title, and
    /// a row-action column with edit and remove icons.
    /// </summary>
    private void BuildGridColumns(RenderTreeBuilder builder)
    {
        // Each lambda is typed to return object, so value-type members such as the enum are boxed
        // inside the expression.
        Expression<Func<ActionTriggerDto, object>> typeExpression = x => x.ActionTriggerType;
        Expression<Func<ActionTriggerDto, object>> startDateExpression = x => x.StartDate;
        Expression<Func<ActionTriggerDto, object>> frequencyExpression = x => x.Frequency;

        builder.OpenComponent<SuperDataGridColumn<ActionTriggerDto>>(28);
        builder.AddComponentParameter(29, "Expression", typeExpression);
        builder.AddComponentParameter(30, "Title", L["Actions.Type"].Value);
        builder.CloseComponent();

        builder.OpenComponent<SuperDataGridColumn<ActionTriggerDto>>(32);
        builder.AddComponentParameter(33, "Title", L["Actions.TimeOfDay"].Value);
        // A template column with no expression, so its cell shows GetTimeOfDay for each row
        // instead of a bound member.
        builder.AddAttribute(34, "ChildContent", (RenderFragment<ActionTriggerDto>)(context => content =>
        {
            content.OpenElement(35, "div");
            content.AddContent(36, GetTimeOfDay(context));
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SuperDataGridColumn<ActionTriggerDto>>(38);
        builder.AddComponentParameter(39, "Expression", startDateExpression);
        builder.AddComponentParameter(40, "Title", L["Actions.StartDate"].Value);
        builder.CloseComponent();

        builder.OpenComponent<SuperDataGridColumn<ActionTriggerDto>>(42);
        builder.AddComponentParameter(43, "Expression", frequencyExpression);
        builder.CloseComponent();

        builder.OpenComponent<SuperDataGridColumn<ActionTriggerDto>>(45);
        builder.AddAttribute(46, "ChildContent", (RenderFragment<ActionTriggerDto>)(context => content =>
        {
            content.OpenElement(47, "div");
            content.AddAttribute(48, "class", "tw-flex tw-space-x-8 tw-items-center tw-justify-center");

            content.OpenElement(49, "svg");
            // The lambda captures this row's trigger, so each edit icon opens the dialog for its
            // own row. Default click handling is prevented on both icons.
            content.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditActionTriggerDialog(context)));
            content.AddEventPreventDefaultAttribute(51, "onclick", true);
            content.AddAttribute(52, "xmlns", "http://www.w3.org/2000/svg");
            content.AddAttribute(53, "viewBox", "0 0 24 24");
            content.AddAttribute(54, "fill", "currentColor");
            content.AddAttribute(55, "class", "tw-w-4 tw-h-4 tw-fill-current tw-text-headertext hover:tw-text-headertext-hover");
            content.AddMarkupContent(56, EditIconPath);
            content.CloseElement();

            content.OpenElement(58, "svg");
            content.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveActionTrigger(context)));
            content.AddEventPreventDefaultAttribute(60, "onclick", true);
            content.AddAttribute(61, "xmlns", "http://www.w3.org/2000/svg");
            content.AddAttribute(62, "viewBox", "0 0 24 24");
            content.AddAttribute(63, "fill", "currentColor");
            content.AddAttribute(64, "class", "tw-w-4 tw-h-4 tw-fill-current tw-text-headertext hover:tw-text-danger");
            content.AddMarkupContent(65, RemoveIconPath);
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
