/*
 * Renders an admin page that lists the current tenant's settings in a table and edits one setting
 * at a time in a dialog, building all markup by hand in the render tree. The list is loaded
 * through TenantSettingsHelper on initialization. Each row's Update button clones that setting
 * into a working copy. The dialog edits the copy through text inputs, a checkbox and a
 * type-specific value component, whose reference is captured so its OnBeforeUpdate hook can run
 * before saving. Saving stamps the date and user, sends a further clone to the helper, reloads the
 * whole list and hides the dialog. Cancelling only hides it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Shared.Pages.Settings.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Select;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace valdetor.Studio.Shared.Pages.Settings
{
    /// <summary>
    /// Only users who satisfy the named authorization policy can reach the /settings route.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "TenantSettingsManagePolicy")]
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        /// <summary>
        /// Shared by every text input in the update dialog through RenderTextInput.
        /// </summary>
        private const string InputCssClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        /// <summary>
        /// The order must match the first five cells written by RenderTenantSettingRow. The Actions
        /// header is appended separately after these.
        /// </summary>
        private static readonly string[] ColumnHeaderKeys =
        {
            "Settings.Admin.Name",
            "Settings.Admin.Description",
            "Settings.Admin.Value",
            "Settings.Admin.ModifiedBy",
            "Settings.Admin.DateModified"
        };

        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Supplies the tenant id used for loading and the user id stamped on updates. It is used
        /// without a null check.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }
        
        [Inject]
        public ValdetorDbService DbService { get; set; }
        
        /// <summary>
        /// Stays null until the first load finishes, and BuildRenderTree shows the loading text
        /// while it is null. Because load errors are swallowed, a failed load leaves it null and
        /// the loading text in place.
        /// </summary>
        public List<TenantSetting> TenantSettings { get; set; }
        
        /// <summary>
        /// Assigned only by the reference capture in the dialog body. Setting types that map to no
        /// component leave it unchanged, and nothing here clears it when the dialog closes.
        /// </summary>
        public BaseSettingTypeComponent BaseSettingTypeComponent { get; set; }
        
        public bool IsUpdateDialogVisibile { get; set; }
        
        /// <summary>
        /// This working copy is what the dialog edits. It is a clone, so typing in the dialog does
        /// not change the row object held in TenantSettings until a save and reload.
        /// </summary>
        private TenantSetting TenantSettingForUpdate { get; set; }
        /// <summary>
        /// These values are passed unchanged to SuperDialog as its Width and Height parameters.
        /// </summary>
        private string UpdateDialogWidth { get; set; } = "85%";
        private string UpdateDialogHeight { get; set; } = "75%";

        /// <summary>
        /// Any exception from loading is discarded, so the page renders with TenantSettings still
        /// null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                TenantSettings = await LoadAllTenantSettings();
            }
            catch (Exception)
            {
            }
        }

        public void ShowUpdateTenantSettingDialog(TenantSetting tenantSetting)
        {
            IsUpdateDialogVisibile = true;
            // Clone returns an object and is cast back. Cancelling therefore leaves the table's
            // instance untouched, and the next open replaces the copy.
            TenantSettingForUpdate = (TenantSetting)tenantSetting.Clone();
        }

        public async Task UpdateTenantSettingAsync()
        {
            // If Base Setting type component has any pre-update code, execute it now
            BaseSettingTypeComponent?.OnBeforeUpdate();

            // Setting current date and the modifiying user
            if (TenantSettingForUpdate != null)
            {
                // Stored as UTC, and written before the save so the persisted record carries the
                // new stamp.
                TenantSettingForUpdate.DateModified = DateTime.UtcNow;
                TenantSettingForUpdate.ModifiedBy = ApplicationState.GetCurrentUserId();
            }

            // A second clone is sent, so the helper receives an instance separate from the
            // dialog's working copy.
            await TenantSettingsHelper.UpdateTenantSettingAsync((TenantSetting)TenantSettingForUpdate.Clone());
            
            // The whole list is reloaded rather than patching one row, so the table shows what was
            // persisted.
            TenantSettings = await LoadAllTenantSettings();

            // The dialog is hidden only after the save and reload both complete. If either throws,
            // execution never reaches this line and the dialog stays open.
            IsUpdateDialogVisibile = false;
        }
        
        private async Task<List<TenantSetting>> LoadAllTenantSettings()
        {
            // Settings are scoped to the tenant id from the cascaded application state.
            return await TenantSettingsHelper.GetAllTenantSettingsAsync(ApplicationState.GetCurrentTenantId());
        }

        public void CancelUpdateTenantSetting()
        {
            // Only hides the dialog; the working copy is simply overwritten the next time a row is
            // opened.
            IsUpdateDialogVisibile = false;
        }
        
        public void IsEncryptedToggled()
        {
            // This flips the flag instead of reading the event's value, so it relies on the
            // checkbox and the field starting in step, which the checked attribute ensures.
            TenantSettingForUpdate.IsEncrypted = !TenantSettingForUpdate.IsEncrypted;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.AddContent(1, L["Settings.Admin.Title"]);
            builder.CloseElement();

            // This branch covers both the state before the load finishes and the state after a
            // failed load.
            if (TenantSettings == null)
            {
                builder.OpenElement(2, "p");
                builder.AddContent(3, L["Common.Loading"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "class", "table");

                // Each region gives the helper its own sequence-number space, so the helper's
                // numbering from 0 does not clash with this method's numbers.
                builder.OpenRegion(6);
                RenderHeaderRow(builder);
                builder.CloseRegion();

                foreach (var tenantSetting in TenantSettings)
                {
                    // Every row uses the same region sequence 7 and no key, so the renderer
                    // matches rows to the previous render by position.
                    builder.OpenRegion(7);
                    RenderTenantSettingRow(builder, tenantSetting);
                    builder.CloseRegion();
                }

                builder.CloseElement();
            }

            // The dialog exists in the tree only while visible, so hiding it removes the dialog
            // and its child components.
            if (IsUpdateDialogVisibile)
            {
                builder.OpenComponent<SuperDialog>(8);
                builder.AddComponentParameter(9, "Width", UpdateDialogWidth);
                builder.AddComponentParameter(10, "Height", UpdateDialogHeight);
                builder.AddComponentParameter(11, "IsDialogShown", IsUpdateDialogVisibile);
                // The header is read from the working copy at render time, so edits to the name
                // input show up in the title after the next render.
                builder.AddAttribute(12, "Header", (RenderFragment)(header => header.AddContent(0, TenantSettingForUpdate.SettingName)));
                builder.AddAttribute(13, "Body", (RenderFragment)RenderUpdateDialogBody);
                builder.AddAttribute(14, "Footer", (RenderFragment)RenderUpdateDialogFooter);
                builder.CloseComponent();
            }
        }

        private void RenderHeaderRow(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "tr");

            foreach (var headerKey in ColumnHeaderKeys)
            {
                builder.OpenElement(1, "th");
                builder.AddAttribute(2, "scope", "col");
                builder.AddContent(3, L[headerKey]);
                builder.CloseElement();
            }

            builder.OpenElement(4, "th");
            builder.AddContent(5, L["Settings.Admin.Actions"]);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderTenantSettingRow(RenderTreeBuilder builder, TenantSetting tenantSetting)
        {
            builder.OpenElement(0, "tr");

            builder.OpenElement(1, "td");
            builder.AddContent(2, tenantSetting.SettingName);
            builder.CloseElement();

            builder.OpenElement(3, "td");
            builder.AddContent(4, tenantSetting.SettingDescription);
            builder.CloseElement();

            builder.OpenElement(5, "td");
            // A List setting is shown as a SuperSelect filled from GetValueAsList. Every other
            // type goes through RenderSettingTypeComponent in View mode without capturing a
            // reference.
            if (tenantSetting.SettingType == "List")
            {
                builder.OpenComponent<SuperSelect<string>>(6);
                builder.AddComponentParameter(7, "Data", tenantSetting.GetValueAsList());
                builder.CloseComponent();
            }
            else
            {
                builder.OpenRegion(8);
                RenderSettingTypeComponent(builder, tenantSetting, TenantSettingActions.View, false);
                builder.CloseRegion();
            }
            builder.CloseElement();

            builder.OpenElement(9, "td");
            builder.AddContent(10, tenantSetting.ModifiedBy);
            builder.CloseElement();

            builder.OpenElement(11, "td");
            builder.AddContent(12, tenantSetting.DateModified);
            builder.CloseElement();

            builder.OpenElement(13, "td");
            builder.OpenComponent<SuperButton>(14);
            // The lambda captures this row's tenantSetting, so each button opens the dialog for
            // its own setting.
            builder.AddComponentParameter(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowUpdateTenantSettingDialog(tenantSetting)));
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, "<i class=\"fas fa-pencil-square-o\"></i> ");
                content.AddContent(1, L["Action.Update"]);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderSettingTypeComponent(RenderTreeBuilder builder, TenantSetting tenantSetting, TenantSettingActions action, bool captureReference)
        {
            // A SettingType with no match, such as "List" when reached from the dialog, yields
            // null, and nothing is rendered for the value.
            Type componentType = tenantSetting.SettingType switch
            {
                "String" => typeof(StringSettingTypeComponent),
                "Boolean" => typeof(BooleanSettingTypeComponent),
                "ListKeyValue" => typeof(ListKeySettingTypeComponent),
                _ => null
            };

            if (componentType == null)
            {
                return;
            }

            builder.OpenComponent(0, componentType);
            builder.AddComponentParameter(1, "TenantSettingAction", action);
            builder.AddComponentParameter(2, "TenantSetting", tenantSetting);
            // Only the dialog passes true. This keeps the view components in the table from
            // overwriting BaseSettingTypeComponent with their own instances.
            if (captureReference)
            {
                builder.AddComponentReferenceCapture(3, component => BaseSettingTypeComponent = (BaseSettingTypeComponent)component);
            }
            builder.CloseComponent();
        }

        private void RenderUpdateDialogBody(RenderTreeBuilder builder)
        {
            // Sequences 0 to 3 are used as region sequences inside RenderTextInput, so each
            // input's inner numbering restarts at 0.
            RenderTextInput(builder, 0, "Settings.Admin.TenantSettingKey", "Setting Key",
                TenantSettingForUpdate.SettingKey, value => TenantSettingForUpdate.SettingKey = value);
            RenderTextInput(builder, 1, "Settings.Admin.TenantSettingName", "Setting Name",
                TenantSettingForUpdate.SettingName, value => TenantSettingForUpdate.SettingName = value);
            RenderTextInput(builder, 2, "Settings.Admin.TenantSettingDescription", "Setting Description",
                TenantSettingForUpdate.SettingDescription, value => TenantSettingForUpdate.SettingDescription = value);
            RenderTextInput(builder, 3, "Settings.Admin.TenantSettingCategory", "Setting Category",
                TenantSettingForUpdate.Category, value => TenantSettingForUpdate.Category = value);

            builder.OpenElement(4, "div");
            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "for", "columnName");
            builder.AddContent(7, L["Settings.Admin.IsEncrypted"]);
            builder.CloseElement();
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "checkbox");
            // Reflects the working copy, keeping the checkbox in step with the flag that
            // IsEncryptedToggled inverts.
            builder.AddAttribute(10, "checked", TenantSettingForUpdate.IsEncrypted);
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, IsEncryptedToggled));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "for", "Value");
            builder.AddContent(15, L["Settings.Admin.Value"]);
            builder.CloseElement();
            builder.OpenRegion(16);
            // Update mode with capture enabled lets UpdateTenantSettingAsync call OnBeforeUpdate
            // on this editor instance before saving.
            RenderSettingTypeComponent(builder, TenantSettingForUpdate, TenantSettingActions.Update, true);
            builder.CloseRegion();
            builder.CloseElement();
        }

        /// <summary>
        /// Performs two-way binding by hand: the value is formatted with BindConverter, and the
        /// onchange binder converts the posted string and passes it to setValue.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string labelKey, string placeholder, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "for", "columnName");
            builder.AddContent(3, L[labelKey]);
            builder.CloseElement();
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "class", InputCssClass);
            builder.AddAttribute(7, "id", "Value");
            builder.AddAttribute(8, "placeholder", placeholder);
            builder.AddAttribute(9, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            // Tells the renderer that the onchange handler updates the value attribute, so the DOM
            // value and the bound field stay consistent during diffing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderUpdateDialogFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-justify-between");

            builder.OpenComponent<SuperButton>(2);
            // The callback awaits the async save before the component re-renders, so the reloaded
            // list and the hidden dialog appear together.
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateTenantSettingAsync));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Update"])));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(5);
            // Cancel just hides the dialog, leaving the list and any stored data untouched.
            builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelUpdateTenantSetting));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Cancel"])));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
