/*
 * Renders an ordered, selectable list of aggregation settings with controls to add, edit, remove
 * and reorder entries, and reports every change to the parent through OnChange. The Settings list
 * is changed in place, so a parent that passed its own list sees the new contents once OnChange
 * fires. Adding and editing both go through one dialog, shown while NewSettingDialogVisible is
 * true; the edit path sets ItemToEdit before opening it, and HandleClose clears both fields again.
 * Reordering acts on the row last clicked, which is held in SelectedItem and used to highlight
 * that row.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;

namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public class AggregatesContainer : ComponentBase
    {
        [Parameter]
        public List<AggregationSettings> Settings { get; set; }

        [Parameter]
        public EventCallback OnChange { get; set; }

        public bool NewSettingDialogVisible { get; private set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        public AggregationSettings SelectedItem { get; set; } = null;
        public AggregationSettings ItemToEdit { get; set; } = null;

        protected override void OnInitialized()
        {
            // Guards against a parent that passes no list, so that Add, Remove, IndexOf and the
            // render loop have a list to work on; a list created here belongs to this component
            // alone.
            if (Settings == null)
                Settings = new();
        }


        /// <summary>
        /// Only raises the flag; BuildRenderTree then appends the dialog after the main markup on
        /// the next render, so one method serves both adding and editing.
        /// </summary>
        void ShowAddNewSettingDialog()
        {
            NewSettingDialogVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Appends at the end, so a new setting lands in the last position until it is moved. The
        /// dialog is closed before the parent is notified, so the closed state is already requested
        /// when the parent reacts.
        /// </summary>
        async Task HandleAddNewAggregateSetting(AggregationSettings aggregationSetting)
        {
            if (Settings == null)
                Settings = new();

            Settings.Add(aggregationSetting);

            HandleClose();
            await OnChange.InvokeAsync();
        }


        /// <summary>
        /// Leaves Settings untouched and does not use its argument; it only closes the dialog and
        /// tells the parent something changed.
        /// </summary>
        async Task HandleEditAggregateSetting(AggregationSettings aggregationSetting)
        {
            HandleClose();
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// Called after add, after edit and from the dialog's own OnClose. Clearing ItemToEdit
        /// means a later open from the header button passes null to the dialog, not the last edited
        /// item.
        /// </summary>
        void HandleClose()
        {
            ItemToEdit = null;
            NewSettingDialogVisible = false;
            StateHasChanged();
        }

        void HandleSelectItem(AggregationSettings item)
        {
            SelectedItem = item;
        }

        /// <summary>
        /// SelectedItem is not cleared here, so it can still refer to the removed item after this
        /// call.
        /// </summary>
        async Task HandleRemoveItem(AggregationSettings item)
        {
            Settings.Remove(item);
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// ItemToEdit is set before the flag goes up, so the dialog's first render already receives
        /// the item.
        /// </summary>
        void HandleEditItem(AggregationSettings item)
        {
            ItemToEdit = item;
            ShowAddNewSettingDialog();
        }

        /// <summary>
        /// Compares by AggregateColumnGuid, not by reference, so a different object with the same
        /// Guid is highlighted as well. For example, if SelectedItem has Guid G and two rows both
        /// carry G, both get the alternate background.
        /// </summary>
        string GetSelectedClass(AggregationSettings item)
        {
            if (SelectedItem != null && SelectedItem.AggregateColumnGuid == item.AggregateColumnGuid)
                return "tw-bg-containerwrapper-alternate";

            return "tw-bg-background";

        }

        /// <summary>
        /// Finds the position with IndexOf, which uses the item's equality, not the Guid test used
        /// for highlighting. The shift itself is left to the MoveUp list extension, and the parent
        /// is notified afterwards.
        /// </summary>
        public async Task MoveUp()
        {
            if (SelectedItem is null)
                return;
            Settings.MoveUp(Settings.IndexOf(SelectedItem));
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// Mirrors MoveUp. With no selection it returns before notifying the parent, so a click
        /// with nothing selected changes nothing and raises no event.
        /// </summary>
        public async Task MoveDown()
        {
            if (SelectedItem is null)
                return;
            Settings.MoveDown(Settings.IndexOf(SelectedItem));
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// Sequence numbers are fixed literals for each source position, as Blazor's diffing needs;
        /// gaps between them are harmless, but reusing a number at two positions would confuse the
        /// diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-border tw-rounded-lg tw-border-primary");

            // Header with the add button
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-2 tw-text-center tw-font-bold tw-text-white tw-bg-primary tw-text-sm tw-flex tw-items-center tw-justify-center tw-space-x-2");
            builder.AddMarkupContent(4, "<div>Aggregates</div>");
            builder.OpenElement(5, "svg");
            builder.AddAttribute(6, "title", "Add New Setting");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddNewSettingDialog));
            builder.AddAttribute(8, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(9, "fill", "none");
            builder.AddAttribute(10, "viewBox", "0 0 24 24");
            builder.AddAttribute(11, "stroke-width", "1.5");
            builder.AddAttribute(12, "stroke", "currentColor");
            builder.AddAttribute(13, "class", "tw-w-6 tw-h-6 tw-text-white hover:tw-opacity-50 tw-cursor-pointer");
            builder.AddMarkupContent(14, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 9v6m3-3H9m12 0a9 9 0 11-18 0 9 9 0 0118 0z\"></path>");
            builder.CloseElement();
            builder.CloseElement();

            // Move down / move up buttons
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-relative tw-text-secondary tw-flex tw-divide-x tw-divide-white");

            // The down arrow comes first and the up arrow second, so the left button calls
            // MoveDown and the right button calls MoveUp.
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-px-2 tw-py-1 tw-flex tw-bg-containerwrapper-alternate tw-items-center tw-justify-center hover:opacity-50 tw-cursor-pointer tw-flex-1");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown));
            builder.AddMarkupContent(22, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M19.5 8.25l-7.5 7.5-7.5-7.5\"></path></svg>");
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-px-2 tw-py-1 tw-flex tw-bg-containerwrapper-alternate tw-items-center tw-justify-center hover:opacity-50 tw-cursor-pointer tw-flex-1");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp));
            builder.AddMarkupContent(27, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 15.75l7.5-7.5 7.5 7.5\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // List of settings
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-flex-1 tw-w-full tw-overflow-hidden");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-h-full tw-w-full tw-relative tw-divide-y tw-overflow-y-auto");
            // Settings is only null here if it was set to null after initialization.
            if (Settings != null)
            {
                // Each lambda below captures this iteration's item, since a foreach variable is
                // new in every pass, so each row's handlers act on their own setting.
                foreach (var item in Settings)
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelectItem(item)));
                    builder.AddAttribute(35, "class", "tw-px-2 tw-py-1 tw-space-x-4 tw-w-full tw-flex tw-items-center tw-items-between tw-cursor-pointer " + GetSelectedClass(item) + " hover:tw-bg-containerwrapper-alternate");
                    // Keying by Guid lets Blazor keep each row's element when the list is
                    // reordered. Blazor throws if two rows have the same key, so Guids must be
                    // unique within Settings.
                    builder.SetKey(item.AggregateColumnGuid);

                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "tw-flex-1 tw-text-sm");
                    builder.AddContent(38, item.AggregateColumnName);
                    builder.CloseElement();

                    builder.OpenElement(40, "svg");
                    // This icon sits inside the row, and a DOM click bubbles up, so clicking it
                    // also runs the row's HandleSelectItem unless propagation is stopped.
                    builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditItem(item)));
                    builder.AddAttribute(42, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddAttribute(43, "fill", "none");
                    builder.AddAttribute(44, "viewBox", "0 0 24 24");
                    builder.AddAttribute(45, "stroke-width", "1.5");
                    builder.AddAttribute(46, "stroke", "currentColor");
                    builder.AddAttribute(47, "class", "tw-w-4 tw-h-4 tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover");
                    builder.AddMarkupContent(48, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.862 4.487l1.687-1.688a1.875 1.875 0 112.652 2.652L10.582 16.07a4.5 4.5 0 01-1.897 1.13L6 18l.8-2.685a4.5 4.5 0 011.13-1.897l8.932-8.931zm0 0L19.5 7.125M18 14v4.75A2.25 2.25 0 0115.75 21H5.25A2.25 2.25 0 013 18.75V8.25A2.25 2.25 0 015.25 6H10\"></path>");
                    builder.CloseElement();

                    builder.OpenElement(50, "svg");
                    // Removal happens at once, with no confirmation, and the parent is notified
                    // straight after.
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRemoveItem(item)));
                    builder.AddAttribute(52, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddAttribute(53, "fill", "none");
                    builder.AddAttribute(54, "viewBox", "0 0 24 24");
                    builder.AddAttribute(55, "stroke-width", "1.5");
                    builder.AddAttribute(56, "stroke", "currentColor");
                    builder.AddAttribute(57, "class", "tw-w-5 tw-h-5 tw-cursor-pointer tw-text-secondary hover:tw-text-danger");
                    builder.AddMarkupContent(58, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18L18 6M6 6l12 12\"></path>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The dialog is rendered outside the bordered container, after it. It receives the
            // whole Settings list along with the item to edit, which is null when opened from the
            // header button.
            if (NewSettingDialogVisible)
            {
                builder.OpenComponent<AggregationSettingsDialog>(59);
                builder.AddComponentParameter(60, "CaseView", CaseView);
                builder.AddComponentParameter(61, "OnAdd", EventCallback.Factory.Create<AggregationSettings>(this, HandleAddNewAggregateSetting));
                builder.AddComponentParameter(62, "OnEdit", EventCallback.Factory.Create<AggregationSettings>(this, HandleEditAggregateSetting));
                builder.AddComponentParameter(63, "AggregationSetting", ItemToEdit);
                builder.AddComponentParameter(64, "Settings", Settings);
                // Because the callback is created with this as receiver, invoking it also makes
                // this component re-render.
                builder.AddComponentParameter(65, "OnClose", EventCallback.Factory.Create(this, HandleClose));
                builder.CloseComponent();
            }
        }
    }
}
