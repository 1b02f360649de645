/*
 * Renders a drop target listing the category columns chosen for a pivot, with up and down arrows
 * to reorder the selected entry and a cross on each row to remove it. Columns arrive by drag and
 * drop. The drop handler reads the column currently held by the cascaded pivot editor and appends
 * it unless one with the same ColumnName is already listed. The highlighted row is kept only in
 * this component, while the list itself is the Items parameter, changed in place. After each
 * change to the list, OnChange fires so the parent can react. The markup is built directly in
 * BuildRenderTree with explicit sequence numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Extensions;

namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public class SelectedCategoriesContainer : ComponentBase
    {
        /// <summary>
        /// Shared by both arrow buttons; tw-flex-1 makes the two split the toolbar width evenly.
        /// </summary>
        private const string ArrowButtonClass = "tw-px-2 tw-py-1 tw-flex tw-bg-containerwrapper-alternate tw-items-center tw-justify-center hover:opacity-50 tw-cursor-pointer tw-flex-1";
        /// <summary>
        /// Opening tag of the pill that labels a row's source; each case appends its own text and
        /// the closing tag.
        /// </summary>
        private const string SourceBadgeStart = "<div class=\"tw-font-Roboto tw-tracking-wider tw-font-medium tw-text-white tw-bg-secondary tw-px-2 tw-py-1 tw-rounded-full\" style=\"font-size:8px;\">";

        /// <summary>
        /// Supplied by an ancestor component; HandleDrop reads its CurrentCategories as the column
        /// being dropped.
        /// </summary>
        [CascadingParameter]
        public PivotEditorComponent PivotEditor { get; set; }

        [Parameter]
        public List<SuperColumn> Items { get; set; }

        /// <summary>
        /// Not a parameter, so the selection is held by this component alone and is only set by
        /// clicking a row.
        /// </summary>
        public SuperColumn SelectedItem { get; set; }

        [Parameter]
        public EventCallback OnChange { get; set; }

        /// <summary>
        /// Does nothing until a row has been selected; the list is reordered in place and the
        /// parent is notified afterwards.
        /// </summary>
        public async Task MoveUp()
        {
            if (Items == null || SelectedItem == null)
                return;

            Items.MoveUp(Items.IndexOf(SelectedItem));
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// Matches by ColumnName rather than by reference, so a row stays highlighted even when the
        /// selected entry is a different object with the same name.
        /// </summary>
        private string GetSelectedClass(SuperColumn item)
        {
            if (SelectedItem != null && SelectedItem.ColumnName == item.ColumnName)
                return "tw-bg-containerwrapper-alternate";
            return "tw-bg-background";
        }

        private void HandleSelectItem(SuperColumn superColumn)
        {
            SelectedItem = superColumn;
        }

        /// <summary>
        /// The parent is notified even when Items is null and nothing was removed.
        /// </summary>
        private async Task HandleRemoveItem(SuperColumn superColumn)
        {
            Items?.Remove(superColumn);
            await OnChange.InvokeAsync();
        }

        public async Task MoveDown()
        {
            if (Items == null || SelectedItem == null)
                return;

            Items.MoveDown(Items.IndexOf(SelectedItem));
            await OnChange.InvokeAsync();
        }

        /// <summary>
        /// Returns early when the editor holds no column, so a drop with nothing dragged leaves the
        /// list untouched.
        /// </summary>
        private async Task HandleDrop(DragEventArgs args)
        {
            if (PivotEditor.CurrentCategories == null)
                return;

            // A null list is replaced with a fresh one held by this component, so the first drop
            // has somewhere to go.
            if (Items == null)
                Items = new List<SuperColumn>();

            // Duplicates are judged by ColumnName, so dropping a column that is already listed
            // neither adds it again nor raises OnChange.
            if (!Items.Any(x => x.ColumnName == PivotEditor.CurrentCategories.ColumnName))
            {
                Items.Add(PivotEditor.CurrentCategories);
                await OnChange.InvokeAsync();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-border tw-rounded-lg tw-border-primary");
            // Browsers fire drop only on an element whose dragover default was cancelled, so this
            // makes the container a valid drop target.
            builder.AddAttribute(2, "ondragover", "event.preventDefault();");
            builder.AddAttribute(3, "ondragstart", "event.dataTransfer.setData('', event.target.id);");
            builder.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, HandleDrop));
            builder.AddMarkupContent(5, "<div class=\"tw-p-2 tw-text-center tw-font-bold tw-text-white tw-bg-primary tw-text-sm\">Category Columns</div>");

            // Reorder buttons
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-relative tw-text-secondary tw-flex tw-divide-x tw-divide-white");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", ArrowButtonClass);
            // The down arrow comes first in the toolbar, to the left of the up arrow.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown));
            builder.AddMarkupContent(12, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M19.5 8.25l-7.5 7.5-7.5-7.5\"></path></svg>");
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", ArrowButtonClass);
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp));
            builder.AddMarkupContent(17, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-6 tw-h-6\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 15.75l7.5-7.5 7.5 7.5\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Selected columns
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex-1 tw-w-full tw-overflow-hidden");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-h-full tw-w-full tw-relative tw-overflow-y-auto tw-divide-y");

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    // Each row's click handlers capture this local, so each handler refers to its
                    // own column.
                    var current = item;

                    // Every row reuses the same sequence numbers, which is allowed inside a loop;
                    // the key set below tells the diff which row is which.
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelectItem(current)));
                    builder.AddAttribute(25, "class", $"tw-px-2 tw-py-1 tw-w-full tw-space-x-4 tw-flex tw-items-center tw-items-between tw-cursor-pointer {GetSelectedClass(current)} hover:tw-bg-containerwrapper-alternate");
                    // Keyed by ColumnName so that after MoveUp, MoveDown or a removal the renderer
                    // moves existing row elements instead of rewriting them in place. Keys must be
                    // unique, and the ColumnName check in HandleDrop keeps dropped columns from
                    // repeating.
                    builder.SetKey(current.ColumnName);

                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-between");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "tw-text-sm");
                    builder.AddContent(30, current.DisplayName);
                    builder.CloseElement();

                    // Sources other than Case and Event get no badge.
                    switch (current.Source)
                    {
                        case SourceEnum.Case:
                            builder.AddMarkupContent(31, SourceBadgeStart + "Case</div>");
                            break;
                        case SourceEnum.Event:
                            builder.AddMarkupContent(32, SourceBadgeStart + "Event</div>");
                            break;
                    }
                    builder.CloseElement();

                    builder.OpenElement(34, "svg");
                    // The cross removes only this row's column and then notifies the parent
                    // through HandleRemoveItem.
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleRemoveItem(current)));
                    builder.AddAttribute(36, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddAttribute(37, "fill", "none");
                    builder.AddAttribute(38, "viewBox", "0 0 24 24");
                    builder.AddAttribute(39, "stroke-width", "1.5");
                    builder.AddAttribute(40, "stroke", "currentColor");
                    builder.AddAttribute(41, "class", "tw-w-5 tw-h-5 tw-cursor-pointer tw-text-secondary hover:tw-text-danger");
                    builder.AddMarkupContent(42, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18L18 6M6 6l12 12\"></path>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
