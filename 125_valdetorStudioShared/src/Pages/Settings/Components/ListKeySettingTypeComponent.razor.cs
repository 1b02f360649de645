/*
 * Shows a tenant setting whose value is a list of key/value pairs as a two-column grid.
 * ListKeyValue reads and writes through the TenantSetting provided by the base component. When a
 * new setting is being added, OnInitialized first stores an empty list, so the grid binds to a
 * list instead of whatever an unset value converts to. The before-add and before-update hooks do
 * nothing for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using valdetor.Studio.SettingService.Settings;
using valdetor.Super.Components.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    public class ListKeySettingTypeComponent : BaseSettingTypeComponent
    {

        /// <summary>
        /// The getter converts the setting's value on each read, and the setter stores a list back
        /// into the setting.
        /// </summary>
        public List<KeyValue> ListKeyValue
        {
            get => TenantSetting.GetValueAsListKeyValue();
            set => TenantSetting.SetValueAsListKeyValue(value);
        }

        protected override void OnInitialized()
        {
            // Only in add mode. When editing, the stored list is left as it is.
            if (TenantSettingAction == TenantSettingActions.Add)
            {
                TenantSetting.SetValueAsListKeyValue(new List<KeyValue>());
            }
        }
        public override void OnBeforeAdd()
        {
        }
        public override void OnBeforeUpdate()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<SuperDataGrid<KeyValue>>(1);
            // Items is read from the setting on each render, so changes to the stored value appear
            // the next time the component renders.
            builder.AddComponentParameter(2, "Items", (ICollection<KeyValue>)ListKeyValue);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<SuperDataGridColumn<KeyValue>>(4);
                // Each column gets an expression that picks the field it displays: Key here, Value
                // in the second column.
                columns.AddComponentParameter(5, "Expression", (Expression<Func<KeyValue, object>>)(e => e.Key));
                columns.AddComponentParameter(6, "Title", "Key");
                columns.CloseComponent();
                columns.AddMarkupContent(7, "\r\n        ");
                columns.OpenComponent<SuperDataGridColumn<KeyValue>>(8);
                columns.AddComponentParameter(9, "Expression", (Expression<Func<KeyValue, object>>)(e => e.Value));
                columns.AddComponentParameter(10, "Title", "Value");
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
