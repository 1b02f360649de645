/*
 * Edits an existing dashboard's name, description, operation-center flag and initial copilot
 * status in a dialog that renders only for users who satisfy the "DashboardManagePolicy"
 * authorization policy. On initialization the editable fields are copied from the Dashboard
 * parameter, the tenant copilot level is fetched, and a dashboard whose panels map to more than
 * one investigation has its copilot status pinned to NoCopilot. The inputs write back only into
 * those copies, so Dashboard itself is unchanged until Update succeeds. HandleFormSubmit then
 * validates the name, copies the values onto Dashboard, saves it through ApplicationState, invokes
 * OnUpdate and publishes two session bus events. Closing sets Visible to false and reports it
 * through VisibleChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.CoPilot;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Button;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using System.Linq;
using valdetor.Shared.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Shared.Pages.Dashboards
{
    /// <summary>
    /// Holds one chat message under the JSON names role, content, sentAt and durationMs; SentAt and
    /// DurationMs are nullable, so either can be absent.
    /// </summary>
    internal sealed class ChatMessageDto
    {
        [JsonPropertyName("role")]
        public string Role { get; set; }

        [JsonPropertyName("content")]
        public string Content { get; set; }

        [JsonPropertyName("sentAt")]
        public DateTime? SentAt { get; set; }

        [JsonPropertyName("durationMs")]
        public long? DurationMs { get; set; }
    }

    public class EditDashboardComponent : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required valdetor.Actions.ActionLogScopedService ActionLogScoped { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required Microsoft.Extensions.Logging.ILogger<AddNewDashboardComponent> Log { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Parameter]
        public bool Visible { get; set; } = false;

        [Parameter]
        public EventCallback<bool> VisibleChanged { get; set; }

        [Parameter]
        public required ValdetorDashboard Dashboard { get; set; }

        /// <summary>
        /// Callback executed after the dashboard has been updated
        /// </summary>
        [Parameter]
        public EventCallback<ValdetorDashboard> OnUpdate { get; set; }

        /// <summary>
        /// Working copy of the name, seeded from Dashboard.Name at initialization and bound to the
        /// name input; it reaches Dashboard.Name only when the submit checks pass.
        /// </summary>
        public string DashboardName { get; set; }

        public string DashboardDescription { get; set; }

        /// <summary>
        /// No input in the render tree binds this, so it carries Dashboard.IsOperationCenter
        /// through to submit unchanged.
        /// </summary>
        public bool OperationCenterInvestigation { get; set; } = false;

        public bool IsValdetorOnly { get; set; } = false;

        public bool Loading { get; private set; } = false;

        /// <summary>
        /// Stays None until the tenant level arrives; while it is None, the copilot dropdown is not
        /// rendered.
        /// </summary>
        public CoPilotSettingsEnum CopilotLevel { get; private set; } = CoPilotSettingsEnum.None;

        /// <summary>
        /// Computed once in OnInitializedAsync, so later changes to the dashboard's panels do not
        /// update it during this instance's life.
        /// </summary>
        public bool Multiinvestigations { get; private set; } = false;

        /// <summary>
        /// Value saved to Dashboard.InitialCopilotStatus on submit; it is set by initialization,
        /// the multi-investigation override or the dropdown callbacks.
        /// </summary>
        private CopilotInitialStatusEnum SelectedCopilotStatus { get; set; }

        protected override async Task OnInitializedAsync()
        {
            ActionLogScoped.LogSimpleAction("AddBegin", "EditDashboardComponent.OnInitialized", "Dashboard");

            DashboardName = Dashboard.Name;
            DashboardDescription = Dashboard.Description;
            OperationCenterInvestigation = Dashboard.IsOperationCenter;
            SelectedCopilotStatus = Dashboard.InitialCopilotStatus;
            // Blazor can render while this await is pending, so the first render may show no
            // copilot dropdown even for a tenant that has copilot enabled.
            CopilotLevel = await ApplicationState.GetTenantCopilotLevel();

            // Check for multi-investigation case
            Multiinvestigations = HasMultipleInvestigations();
            // Copilot status is forced to NoCopilot here, so the value loaded from the
            // dashboard is replaced before the first render. This status is also what gets saved
            // on submit, because the dropdown is not rendered in this case and nothing else can
            // change it.
            if (Multiinvestigations)
            {
                // Force NoCopilot when multi-investigations
                SelectedCopilotStatus = CopilotInitialStatusEnum.NoCopilot;
            }
        }

        public async Task HandleFormSubmit()
        {
            // The handle is closed with OutcomeSuccess after the save, or with OutcomeError if
            // anything in the try block throws.
            var log = ActionLogScoped.StartLogAction("Add", "HandleFormSubmit", "Dashboard");

            try
            {
                // Checks run in a fixed order: null or empty name, then length (100 characters
                // passes, 101 fails), then a case-insensitive duplicate search.
                if (string.IsNullOrEmpty(DashboardName))
                {
                    MessageService.ShowError("A dashboard name is required");
                    Loading = false;
                    return;
                }
                else if (DashboardName.Length > 100)
                {
                    MessageService?.ShowError("Ensure name is less than 100 characters.");
                    return;
                }
                Loading = true;
                // The dashboard being edited is excluded, so keeping its own name, or changing
                // only the casing, passes. Renaming to "sales" fails when another dashboard in the
                // project is named "Sales".
                var duplicate = ApplicationState.GetCurrentProjectDashboardsOrdered()
                    .Where(d => d.DashboardId != Dashboard.DashboardId)
                    .Any(d => string.Equals(d.Name, DashboardName, StringComparison.OrdinalIgnoreCase));
                if (duplicate)
                {
                    MessageService.ShowError($"Dashboard with name, \"{DashboardName}\" already exists");
                    Loading = false;
                    return;
                }

                // The values are copied only after every check passes, so a rejected submit leaves
                // Dashboard exactly as it was.
                Dashboard.Name = DashboardName;
                Dashboard.Description = DashboardDescription;
                Dashboard.IsOperationCenter = OperationCenterInvestigation;
                Dashboard.InitialCopilotStatus = SelectedCopilotStatus;

                // The save runs before OnUpdate and the events, so listeners that react to them
                // see the dashboard after it has been saved.
                ApplicationState.SaveDashboardAndPanels(Dashboard, false);
                ActionLogScoped.OutcomeSuccess(log);
                await OnUpdate.InvokeAsync(Dashboard);
                // Both events carry the dashboard's id; the first asks for it to be selected in
                // the explorer.
                SessionBus.Publish(new valdetor.Shared.Events.UpdateExplorerSelectedEvent { Selected = Dashboard.DashboardId });
                // This event publishes the status actually stored on the dashboard, which includes
                // the forced NoCopilot for multi-investigation dashboards.
                SessionBus.Publish(new valdetor.Shared.Events.UpdateDashboardCopilotStatusEvent { DashboardId = Dashboard.DashboardId, Status = Dashboard.InitialCopilotStatus });
                Loading = false;
            }
            catch (Exception ex)
            {
                Loading = false;
                ActionLogScoped.OutcomeError(log, ex);
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Used by both the dialog's close callback and the Cancel button. The working copies are
        /// not reset, so text typed earlier remains while this instance lives.
        /// </summary>
        private async Task HandleOnClose()
        {
            Visible = false;
            await VisibleChanged.InvokeAsync(Visible);
        }

        /// <summary>
        /// Receives the dropdown's OnSelectedItemChanged; the SelectedItemChanged lambda below sets
        /// the same field, so either callback updates the selection.
        /// </summary>
        private void HandleOnCopilotStatusChanged(CopilotInitialStatusEnum selectedStatus)
        {
            SelectedCopilotStatus = selectedStatus;
        }

        /// <summary>
        /// Collects the non-empty InputBlockIds of all panels and asks the current project for
        /// their investigations; a count above one returns true. For example, two panels that feed
        /// from blocks in different investigations give a count of 2 and return true, while a
        /// dashboard with no panels returns false. The Where/Select is deferred, so it is
        /// enumerated inside FindInvestigationsByBlockIds, and any exception is shown and treated
        /// as false.
        /// </summary>
        private bool HasMultipleInvestigations()
        {
            try
            {
                if (Dashboard?.DashboardPanels != null)
                {
                    var sequenceIds = Dashboard.DashboardPanels
                        .Where(x => x.InputBlockId != Guid.Empty)
                        .Select(x => x.InputBlockId);

                    if (sequenceIds != null)
                    {
                        var investigations = ApplicationState.GetCurrentProject().FindInvestigationsByBlockIds(sequenceIds);
                        if (investigations != null && investigations.Count > 1)
                        {
                            return true; // Multi-investigations - NoCopilot only
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                return false;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the Blazor diff matches the same frames on each
        /// render. No NotAuthorized content is given, so users outside the policy see nothing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddAttribute(1, "Policy", "DashboardManagePolicy");
            builder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => dialogBuilder =>
            {
                dialogBuilder.OpenComponent<SuperDialog>(3);
                dialogBuilder.AddAttribute(4, "Width", "45%");
                // Visible is read on every render, so setting it and re-rendering shows or hides
                // the dialog.
                dialogBuilder.AddAttribute(5, "IsDialogShown", Visible);
                // With the built-in close button hidden, the dialog is dismissed through
                // OnCloseDialog or the Cancel button, and both call HandleOnClose.
                dialogBuilder.AddAttribute(6, "HideCloseButton", true);
                dialogBuilder.AddAttribute(7, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
                dialogBuilder.AddAttribute(8, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(9, "div");
                    headerBuilder.AddAttribute(10, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    headerBuilder.AddContent(11, L["Dashboard.EditDashboard"].Value);
                    headerBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(12, "Body", (RenderFragment)(bodyBuilder =>
                {
                    bodyBuilder.OpenElement(13, "div");
                    bodyBuilder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-3");

                    bodyBuilder.OpenComponent<ValdetorSimpleInputText>(15);
                    bodyBuilder.AddAttribute(16, "LabelText", L["Label.Name"].Value);
                    bodyBuilder.AddAttribute(17, "PlaceHolderText", L["Dashboard.EnterDashboardName"].Value);
                    bodyBuilder.AddAttribute(18, "Value", DashboardName);
                    bodyBuilder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { DashboardName = value; }));
                    bodyBuilder.CloseComponent();

                    bodyBuilder.OpenComponent<ValdetorSimpleInputTextArea>(21);
                    bodyBuilder.AddAttribute(22, "LabelText", L["Label.Description"].Value);
                    bodyBuilder.AddAttribute(23, "Rows", (int?)10);
                    bodyBuilder.AddAttribute(24, "PlaceHolderText", L["Dashboard.EnterDashboardDescription"].Value);
                    bodyBuilder.AddAttribute(25, "Value", DashboardDescription);
                    bodyBuilder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { DashboardDescription = value; }));
                    bodyBuilder.CloseComponent();

                    // Only one of three outcomes renders: a warning for multi-investigation
                    // dashboards, the dropdown when the tenant has any copilot level, or nothing.
                    // The warning branch is checked first, so it wins even when copilot is
                    // enabled.
                    if (Multiinvestigations)
                    {
                        bodyBuilder.OpenElement(27, "div");
                        bodyBuilder.AddAttribute(28, "class", "tw-text-danger tw-text-sm tw-font-medium");
                        bodyBuilder.AddContent(29, L["Dashboard.CopilotDisabledMultiInvestigation"].Value);
                        bodyBuilder.CloseElement();
                    }
                    else if (CopilotLevel != CoPilotSettingsEnum.None)
                    {
                        bodyBuilder.OpenElement(30, "div");
                        bodyBuilder.OpenComponent<ValdetorDropdownEnumSingle<CopilotInitialStatusEnum>>(31);
                        bodyBuilder.AddAttribute(32, "Items", ValidCopilotStatusOptions);
                        bodyBuilder.AddAttribute(33, "OnSelectedItemChanged", EventCallback.Factory.Create<CopilotInitialStatusEnum>(this, HandleOnCopilotStatusChanged));
                        bodyBuilder.AddAttribute(34, "SelectedItem", SelectedCopilotStatus);
                        bodyBuilder.AddAttribute(35, "SelectedItemChanged", EventCallback.Factory.Create<CopilotInitialStatusEnum>(this, (CopilotInitialStatusEnum value) => { SelectedCopilotStatus = value; }));
                        bodyBuilder.CloseComponent();
                        bodyBuilder.CloseElement();
                    }

                    bodyBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(36, "Footer", (RenderFragment)(footerBuilder =>
                {
                    footerBuilder.OpenElement(37, "div");
                    footerBuilder.AddAttribute(38, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                    footerBuilder.OpenComponent<SuperButton>(39);
                    // Cancel only hides the dialog; it neither restores the working copies nor
                    // touches Dashboard.
                    footerBuilder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
                    footerBuilder.AddAttribute(41, "ButtonStyle", ButtonStyle.Outline);
                    footerBuilder.AddAttribute(42, "ButtonClassColor", "danger");
                    footerBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(44, L["Action.Cancel"].Value);
                    }));
                    footerBuilder.CloseComponent();

                    footerBuilder.OpenComponent<SuperButton>(46);
                    // HandleFormSubmit does not change Visible, so a successful update leaves the
                    // dialog's visibility to whoever handles OnUpdate or VisibleChanged.
                    footerBuilder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFormSubmit));
                    footerBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(49, L["Action.Update"].Value);
                    }));
                    footerBuilder.CloseComponent();

                    footerBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every value of CopilotInitialStatusEnum, ordered by underlying value, is offered in the
        /// dropdown, including NoCopilot.
        /// </summary>
        public List<CopilotInitialStatusEnum> ValidCopilotStatusOptions { get; set; } = Enum.GetValues(typeof(CopilotInitialStatusEnum)).Cast<CopilotInitialStatusEnum>().ToList();
    }
}
