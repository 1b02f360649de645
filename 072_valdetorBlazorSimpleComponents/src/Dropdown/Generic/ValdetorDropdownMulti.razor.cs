using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Super.Components.Selector;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Blazor.SimpleComponents.Dropdown.Generic {
    /// <summary>
    /// Searchable dropdown which allows selecting one or more items
    /// </summary>
    public class ValdetorDropdownMulti : ComponentBase {
        #region Private Fields

        /// <summary>
        /// Unique id of this dropdown, used to link the label to the selector
        /// </summary>
        private string Id { get; set; } = $"{nameof(ValdetorDropdownMulti)}-{Guid.NewGuid()}";

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// The list of available items to search through and select from
        /// </summary>
        /// <remarks>
        /// Updates propagate to the child <see cref="SuperDropdownSelector"/>
        /// </remarks>
        [Parameter]
        public List<SuperSelectorDataItem> Items { get; set; }

        /// <summary>
        /// Callback when the list of available items to search through and select from have changed
        /// </summary>
        /// <remarks>
        /// Updates propagate to the child <see cref="SuperDropdownSelector"/>
        /// </remarks>
        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> ItemsChanged { get; set; }

        /// <summary>
        /// List of currently selected items, or when in multi mode, the default list of selected items
        /// </summary>
        [Parameter]
        public List<SuperSelectorDataItem> SelectedItems { get; set; }

        /// <summary>
        /// Callback when the list of currently selected items, the default list of selected items changes
        /// </summary>
        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> SelectedItemsChanged { get; set; }

        /// <summary>
        /// Callback when the list of currently selected items changes
        /// </summary>
        [Parameter]
        public EventCallback<List<SuperSelectorDataItem>> OnSelectedItemsChanged { get; set; }

        /// <summary>
        /// When set, prevents the dropdown from automatically sorting its items
        /// </summary>
        [Parameter]
        public bool DisableAutoSort { get; set; } = default;

        /// <summary>
        /// Enables pasting from other apps to quickly add multiple
        /// items at once
        /// </summary>
        [Parameter]
        public bool EnablePasteSelection { get; set; } = default;

        /// <summary>
        /// When set, allows the selector dropdown to report errors to calling UX
        /// </summary>
        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// When set, allows the dropdown to be "empty" or "null"
        /// </summary>
        [Parameter]
        public bool AllowNulls { get; set; } = false;

        /// <summary>
        /// Since these primitive components are rendered without any surrounding UX,
        ///
        /// This property allows adding an inline visible label for the selector
        /// </summary>
        [Parameter]
        public string LabelText { get; set; } = default;

        /// <summary>
        /// Sets the prompt/clue text to show in the selector when nothing is selected,
        /// to remind the user what to do
        /// </summary>
        [Parameter]
        public string PlaceholderText { get; set; } = default;

        /// <summary>
        /// Overridable switch to prevent multi selection mode for a multi dropdown
        /// </summary>
        [Parameter]
        public bool IsMulti { get; set; } = true;

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Renders a column holding the optional label and the selector. Sequence numbers are fixed
        /// literals so the render diff can match frames between renders, so keep each number tied
        /// to its call when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            // Vertical spacing is only added when a label is rendered, so an unlabelled selector
            // has no gap above it.
            builder.AddAttribute(1, "class", $"tw-flex tw-flex-col {(string.IsNullOrEmpty(LabelText) ? "" : "tw-space-y-1")} ");
            if (!string.IsNullOrEmpty(LabelText)) {
                builder.OpenComponent<ValdetorLabel>(2);
                builder.AddComponentParameter(3, "Id", Id);
                builder.AddComponentParameter(4, "LabelText", LabelText);
                builder.CloseComponent();
            }
            // The selector starts at sequence 5 whether or not the label branch ran, so showing or
            // hiding the label does not make the diff rebuild the selector and lose its state.
            builder.OpenComponent<SuperDropdownSelector>(5);
            builder.AddComponentParameter(6, "VisibleChipCount", 10);
            builder.AddComponentParameter(7, "PasteMode", EnablePasteSelection);
            // Callbacks are created with this component as receiver, so this component re-renders
            // after each one is handled.
            builder.AddComponentParameter(8, "OnSelectedItemsChanged",
                EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, HandleSelectionChanged));
            builder.AddComponentParameter(9, "OnExceptionThrown",
                EventCallback.Factory.Create<Exception>(this, HandleExceptionRaised));
            builder.AddComponentParameter(10, "DisableSort", DisableAutoSort);
            builder.AddComponentParameter(11, "PlaceholderText", PlaceholderText);
            builder.AddComponentParameter(12, "Multiple", IsMulti);
            builder.AddComponentParameter(13, "Items", Items);
            // The new list is stored here before the parent is told, so the next render passes it
            // back to the selector even when the parent does not bind Items.
            builder.AddComponentParameter(14, "ItemsChanged",
                EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value => {
                    Items = value;
                    await HandleItemsChanged();
                }));
            builder.AddComponentParameter(15, "SelectedItems", SelectedItems);
            // As with Items, the selection is stored first so the next render keeps it even
            // without a parent binding.
            builder.AddComponentParameter(16, "SelectedItemsChanged",
                EventCallback.Factory.Create<List<SuperSelectorDataItem>>(this, async value => {
                    SelectedItems = value;
                    await HandleSelectedItemsChanged();
                }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion Protected Methods

        #region Private Methods

        private async Task HandleSelectionChanged(List<SuperSelectorDataItem> values) {
            await SelectedItemsChanged.InvokeAsync(values);
            await OnSelectedItemsChanged.InvokeAsync(values);
        }

        /// <summary>
        /// With no OnException set, this call does nothing.
        /// </summary>
        private async Task HandleExceptionRaised(Exception ex) {
            await OnException.InvokeAsync(ex);
        }

        private async Task HandleItemsChanged() {
            await ItemsChanged.InvokeAsync(Items);
        }

        private async Task HandleSelectedItemsChanged() {
            await SelectedItemsChanged.InvokeAsync(SelectedItems);
        }

        #endregion Private Methods
    }
}
