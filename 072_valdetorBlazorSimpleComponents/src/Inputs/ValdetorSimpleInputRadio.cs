/*
 * Renders a radio group for an enum-typed TItem: one radio input and text label for each entry in
 * Items, inside a flex column that shows a ValdetorLabel first when LabelText is set. Picking an
 * option stores that item in Value and then raises ValueChanged and OnValueChanged, so a parent
 * can bind Value two-way and still get a separate notification.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.SimpleComponents.Label;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Blazor.SimpleComponents.Inputs
{
    public class ValdetorSimpleInputRadio<TItem> : ComponentBase where TItem : Enum
    {
        [Parameter]
        public List<TItem> Items { get; set; }

        [Parameter]
        public TItem Value { get; set; }

        [Parameter]
        public string LabelText { get; set; }

        [Parameter]
        public EventCallback<TItem> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<TItem> OnValueChanged { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>
        /// Built once per instance, such as ValdetorSimpleInputRadio- followed by a fresh Guid,
        /// because nameof drops the type argument; the same value goes to the label and serves as
        /// the group name.
        /// </summary>
        public string Id { get; set; } = ($"{nameof(ValdetorSimpleInputRadio<TItem>)}-{Guid.NewGuid()}");

        /// <summary>
        /// ValueChanged is raised before OnValueChanged, and both receive the Value the change
        /// binder has already assigned.
        /// </summary>
        private async Task HandleValueChanged()
        {
            await ValueChanged.InvokeAsync(Value);
            await OnValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "tw-flex tw-flex-col " + ((string.IsNullOrEmpty(LabelText)) ? "" : "tw-space-y-1") + " ");
            if (!string.IsNullOrEmpty(LabelText))
              {
                __builder.OpenComponent<valdetor.Blazor.SimpleComponents.Label.ValdetorLabel>(2);
                __builder.AddComponentParameter(3, "Id", Id);
                __builder.AddComponentParameter(4, "LabelText", LabelText);
                __builder.CloseComponent();
              }

            // With Items null, only the wrapper and the optional label render.
            if (Items != null)
              {
                foreach (var item in Items)
                  {
                    __builder.OpenElement(5, "input");
                    // Caller attributes are added first, so the type, name, value and checked set
                    // below win over any caller attribute with the same name.
                    __builder.AddMultipleAttributes(6, AdditionalAttributes);
                    __builder.AddAttribute(7, "type", "radio");
                    // Every instance uses its own Id as the group name, so two radio groups on one
                    // page keep separate selections.
                    __builder.AddAttribute(8, "name", Id);
                    __builder.AddAttribute(9, "value", BindConverter.FormatValue(item));
                    // Only the item equal to the current Value under the default equality comparer
                    // renders as checked.
                    __builder.AddAttribute(9, "checked", EqualityComparer<TItem>.Default.Equals(item, Value));
                    // The binder parses the posted value string back to TItem, writes it to Value
                    // and then runs both callbacks.
                    __builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, async __value =>
                    {
                        Value = __value;
                        await HandleValueChanged();
                    }, Value));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(11, "\r\n            ");
                    __builder.OpenElement(12, "label");
                    __builder.AddContent(13, item.GetDisplayName());
                    __builder.CloseElement();
                  }
              }

            __builder.CloseElement();
        }
    }
}
