/*
 * Adapts the generic ValdetorDropdownObjectSingle to SuperActivityInfo entries that are identified
 * by name. On initialization it resolves SelectedItemName against Items by ActivityName. If the
 * name is not found, it adds a placeholder entry so the dropdown can still show it. A user
 * selection from the inner dropdown is re-raised through four callbacks: first the object, then
 * its ActivityName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown.Activities
{
    public class ValdetorDropdownActivitiesSingle : ComponentBase
    {
        #region Parameters

        [Parameter]
        public List<SuperActivityInfo> Items { get; set; }

        /// <summary>
        /// Private state rather than a parameter. It is two-way bound with the inner dropdown so
        /// the selection survives this wrapper's re-renders.
        /// </summary>
        private SuperActivityInfo SelectedItem { get; set; }

        [Parameter]
        public string SelectedItemName { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<SuperActivityInfo> SelectedItemChanged { get; set; }

        [Parameter]
        public EventCallback<SuperActivityInfo> OnSelectedItemChanged { get; set; }

        [Parameter]
        public EventCallback<string> SelectedItemNameChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnSelectedItemNameChanged { get; set; }

        [Parameter]
        public EventCallback<System.Exception> OnException { get; set; }
        #endregion

        [Parameter]
        public bool AllowNulls { get; set; }

        #region Uncategorized
        /// <summary>
        /// Runs once per component instance, so later changes to SelectedItemName or Items from the
        /// parent are not re-resolved here.
        /// </summary>
        protected override void OnInitialized()
        {
            if (!string.IsNullOrEmpty(SelectedItemName))
            {
                // The first entry with an equal ActivityName wins, and a null Items list yields no
                // match.
                SelectedItem = Items?.FirstOrDefault(x => x.ActivityName == SelectedItemName);

                if (SelectedItem is null)
                {
                    // For example, if SelectedItemName is "Foo" and no entry matches, a
                    // placeholder whose ActivityName and DisplayName are both "Foo" is added.
                    SelectedItem = new SuperActivityInfo()
                    {
                        ActivityName = SelectedItemName,
                        DisplayName = SelectedItemName,
                    };

                    // A new list is built from the existing entries plus the placeholder, so the
                    // parent's list object is not modified. A null Items list becomes a
                    // one-element list.
                    Items = new(Items ?? Enumerable.Empty<SuperActivityInfo>()) { SelectedItem };
                }
            }
            else
            {
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Each callback is awaited in turn: the object callbacks first, then the name callbacks.
        /// When nulls are allowed, a null selection produces a null name.
        /// </summary>
        private async Task HandleOnSelectionChanged(SuperActivityInfo value)
        {
            await SelectedItemChanged.InvokeAsync(value);
            await OnSelectedItemChanged.InvokeAsync(value);
            await HandleOnSelectionNameChanged(value);
        }

        private async Task HandleOnSelectionNameChanged(SuperActivityInfo value)
        {
            await SelectedItemNameChanged.InvokeAsync(value?.ActivityName);
            await OnSelectedItemNameChanged.InvokeAsync(value?.ActivityName);
        }
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownObjectSingle<SuperActivityInfo>>(0);
            builder.AddComponentParameter(1, "LabelText", LabelText);
            builder.AddComponentParameter(2, "AllowNulls", AllowNulls);
            // The null-conditional access lets a null entry display as null instead of throwing.
            builder.AddComponentParameter(3, "DisplayNameFieldSelector", new Func<SuperActivityInfo, string>(x => x?.DisplayName));
            builder.AddComponentParameter(4, "OnSelectedItemChanged",
                EventCallback.Factory.Create<SuperActivityInfo>(this, async selection => await HandleOnSelectionChanged(selection)));
            builder.AddComponentParameter(5, "OnException",
                EventCallback.Factory.Create<Exception>(this, async exception => await OnException.InvokeAsync(exception)));
            builder.AddComponentParameter(6, "Items", Items);
            // Both write-back callbacks only update local state. Outward notification happens
            // solely through the inner OnSelectedItemChanged above.
            builder.AddComponentParameter(7, "ItemsChanged",
                EventCallback.Factory.Create<List<SuperActivityInfo>>(this, value => Items = value));
            builder.AddComponentParameter(8, "SelectedItem", SelectedItem);
            builder.AddComponentParameter(9, "SelectedItemChanged",
                EventCallback.Factory.Create<SuperActivityInfo>(this, value => SelectedItem = value));
            builder.CloseComponent();
        }
    }
}
