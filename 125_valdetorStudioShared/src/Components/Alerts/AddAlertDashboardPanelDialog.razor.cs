/*
 * Collects a title and an optional description for a new alert panel, validates them and announces
 * the finished panel to the rest of the session. OnInitialized prepares the error list and a
 * default title. ValidateInputSettings gates HandleCreatePanel, which builds the panel, publishes
 * an AddCustomDashboardPanelEvent on the session bus and then closes the dialog through the parent
 * callback. Nothing is saved here; other subscribers to the event act on the new panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.Dashboard.Panels.Alert;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Alerts
{
    /// <summary>
    /// The add alerts dashboard panel dialog component class.
    /// </summary>
    public partial class AddAlertDashboardPanelDialog : ComponentBase
    {
        #region Cascading Parameters

        /// <summary>
        /// HandleCreatePanel reads the current user's display name and id from this cascaded state
        /// to fill the creator fields.
        /// </summary>
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region Services

        [Inject] private ILogger<AddAlertDashboardPanelDialog> Log { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// The parent receives false both when the user cancels and after a panel has been
        /// published.
        /// </summary>
        [Parameter] public EventCallback<bool> OnCloseDialog { get; set; }

        [Parameter] public Guid DashboardId { get; set; }

        #endregion

        #region Injected Services

        [Inject] public required ISessionBus SessionBus { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        /// <summary>
        /// Rebuilt on every ValidateInputSettings call, so it only holds the messages from the
        /// latest attempt.
        /// </summary>
        public List<string> ValidationErrorMessages { get; private set; }

        private string Title { get; set; }

        private string Description { get; set; }

        public DashboardPanelAlert? DashboardPanel { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                this.ValidationErrorMessages = new List<string>();
                // A placeholder only, because HandleCreatePanel replaces it with a new instance.
                this.DashboardPanel = new DashboardPanelAlert();

                // Because of this default title, validation passes unless the user clears the
                // title field.
                this.Title = L["Alert.DefaultTitle"];
            }
            catch (Exception error)
            {
                // Failures are logged with the class and method name and then shown to the user;
                // the dialog stays open.
                this.Log.LogError(error, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                this.MessageService.ShowError(error);
            }
        }

        public void ValidateInputSettings()
        {
            // Clearing first keeps messages from an earlier failed attempt from piling up.
            this.ValidationErrorMessages.Clear();

            // A null or empty title adds a message, but a title of only spaces passes this check.
            if (string.IsNullOrEmpty(Title))
            {
                this.ValidationErrorMessages.Add(L["Alert.TitleRequired"]);
            }

            // Any message stops here, so no event is published and the dialog stays open for
            // correction.
            if (this.ValidationErrorMessages.Any())
            {
                this.MessageService.ShowErrors(this.ValidationErrorMessages);
                return;
            }

            this.HandleCreatePanel();
        }

        public void HandleOnCloseDialog()
        {
            // The callback is not awaited, so this method returns before the parent has finished
            // handling the close.
            this.OnCloseDialog.InvokeAsync(false);
        }

        /// <summary>
        /// Every field is filled before publishing so subscribers receive a complete panel. Each
        /// call fills in a new DashboardPanel instance with a fresh Id. New panels take a 2×2 size.
        /// Description stays null when the field was never edited.
        /// </summary>
        public void HandleCreatePanel()
        {
            this.DashboardPanel = new DashboardPanelAlert();
            this.DashboardPanel.Id = Guid.NewGuid();
            this.DashboardPanel.Title = this.Title;
            this.DashboardPanel.Description = this.Description;
            this.DashboardPanel.SizeX = 2;
            this.DashboardPanel.SizeY = 2;
            this.DashboardPanel.DashboardId = this.DashboardId;
            this.DashboardPanel.CreatedByUserDisplayName = ApplicationState.GetCurrentUserDisplayName();
            this.DashboardPanel.CreatedByUserId = ApplicationState.GetCurrentUserId();
            this.DashboardPanel.ExtraOptions = new ();

            // The dashboard id goes both on the event and inside the panel, and both take the same
            // parameter value.
            SessionBus.Publish(new AddCustomDashboardPanelEvent()
            {
                DashboardId = this.DashboardId,
                DashboardPanel = this.DashboardPanel,
            });

            // The dialog closes only after the event has been published.
            this.HandleOnCloseDialog();
        }
    }
}
