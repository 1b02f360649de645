/*
 * Provides a Blazor dialog that creates a new tenant or edits an existing one, with its markup
 * built by hand in BuildRenderTree instead of a Razor template. OnInitialized loads the tenant
 * when TenantId names an existing record, fills the bound TenantViewModel, and so chooses edit or
 * create mode. The first render shows a loading placeholder; OnAfterRenderAsync then reads the
 * license limit, sets Ready and renders the form. The Save button calls UpdateTenant or
 * CreateNewTenant. Each runs a local duplicate-name check and FluentValidation, then calls
 * TenantService. On success it raises OnSubmit with the tenant id, and on failure it shows a
 * message through MessageService.
 */
using FluentValidation;
using FluentValidation.Results;
using valdetor.Blazor.SimpleComponents.Dropdown.Text;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Licensing;
using valdetor.Shared.Service.Requests;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;
using valdetor.Shared.Helpers;

namespace valdetor.Studio.Shared.Pages.Admin.Tenant
{
    /// <summary>
    /// Dialog component for creating or editing one tenant. The form state lives in NewTenant plus
    /// a few standalone properties, which are MaxCases, SelectedTimeZone and HasExpirationDate. The
    /// submit handlers read them all together when Save is clicked.
    /// </summary>
    public class CreateUpdateTenantDialog : ComponentBase
    {
        /// <summary>
        /// Application state
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Database Service
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Tenant Service
        /// </summary>
        [Inject]
        public required TenantService TenantService { get; set; }

        /// <summary>
        /// Message Service
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Navigator service
        /// </summary>
        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Localizer service for resource strings
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// The event callback for the dialog close
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// The event callback for the dialog submit
        /// </summary>
        [Parameter]
        public EventCallback<Guid> OnSubmit { get; set; } = new();

        /// <summary>
        /// List of existing Tenants
        /// </summary>
        [Parameter]
        public List<ManageTenantDataObject> Tenants { get; set; }

        /// <summary>
        /// Bool for Edit Mode
        /// </summary>
        public bool EditMode { get; private set; }

        /// <summary>
        /// Bool for Saving State
        /// </summary>
        public bool Saving { get; private set; }

        /// <summary>
        /// Validator for Update or Create Tenant
        /// </summary>
        public CreateTenantValidator Validator { get; private set; } = null!;

        /// <summary>
        /// Result for Validator
        /// </summary>
        public ValidationResult ValidatorResult { get; private set; } = null!;

        /// <summary>
        /// TenantId - null for Create mode.
        /// </summary>
        [Parameter]
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Existing time zone setting of the tenant
        /// </summary>
        public TblTenantSetting OldTenantSetting { get; private set; } = null!;

        /// <summary>
        /// Tenant used for Edit Mode - null for Create Mode
        /// </summary>
        public TblTenant ExistingTenant { get; private set; } = null!;

        // Define the bindable object to hold form data
        private TenantViewModel NewTenant { get; set; } = new();

        /// <summary>
        /// Gets list of available TimeZones
        /// </summary>
        public List<string> TimeZones { get; private set; } = TimeZoneInfo.GetSystemTimeZones().Select(x => x.DisplayName).ToList();

        /// <summary>
        /// Selected Time zone initialized to be empty string
        /// </summary>
        public string SelectedTimeZone { get; set; } = string.Empty;

        /// <summary>
        /// Current Tenant Count
        /// </summary>
        public int CurrentTenantCount { get; private set; }

        /// <summary>
        /// Is Page Ready to display
        /// </summary>
        public bool Ready { get; private set; }
        /// <summary>
        /// Tenant limit read from the license in PopulateLicensesFields; it is 2 when the license
        /// has no "MaxTenants" field. MaxCases is kept outside NewTenant, and any negative value
        /// (the default is -1) is sent to the service as null. PageTitle is set once in
        /// OnInitialized from the mode.
        /// </summary>
        public int MaxTenantCount { get; private set; }
        public int MaxCases { get; set; } = -1;
        public string PageTitle { get; private set; }

        /// <summary>
        /// Gets or sets whether the tenant has an expiration date.
        /// </summary>
        public bool HasExpirationDate
        {
            // Reads the backing field, which OnInitialized sets directly from whether the loaded
            // tenant already has an expiration date.
            get => _hasExpirationDate;
            set
            {
                // Unticking clears the date, so a later save sends null. Ticking keeps an existing
                // date, or else defaults it to three months from now in UTC.
                _hasExpirationDate = value;
                if (!value)
                {
                    NewTenant.ExpirationDate = null;
                }
                else if (NewTenant.ExpirationDate == null)
                {
                    NewTenant.ExpirationDate = DateTime.UtcNow.AddMonths(3);
                }
            }
        }
        /// <summary>
        /// Backing field for HasExpirationDate; it stays false in create mode until the checkbox is
        /// ticked.
        /// </summary>
        private bool _hasExpirationDate;

        /// <summary>
        /// Gets or sets the expiration date - computed property for ValdetorSimpleInputDate binding.
        /// </summary>
        public DateTime ExpirationDateValue
        {
            // Gives the date input a value even when NewTenant has no date. The three-month
            // fallback is computed on each read and is stored only if the input writes a value
            // back.
            get => NewTenant.ExpirationDate ?? DateTime.UtcNow.AddMonths(3);
            set => NewTenant.ExpirationDate = value;
        }

        /// <summary>
        /// Backs the quick-pick buttons: for example, months = 6 sets the date to six months from
        /// the current UTC time, whatever date was there before, then re-renders.
        /// </summary>
        private void SetExpirationMonths(int months)
        {
            // This overwrites any date picked manually in the date input.
            NewTenant.ExpirationDate = DateTime.UtcNow.AddMonths(months);
            StateHasChanged();
        }

        /// <summary>
        /// Decides the mode once, when the component starts. Edit mode needs TenantId to be set and
        /// the database lookup to return a tenant. A missing or unknown id leaves the dialog in
        /// create mode.
        /// </summary>
        protected override void OnInitialized()
        {
            if (TenantId != null)
            {
                // Admin lookup by id; a null result falls through to create mode below, with the
                // time zone preset to UTC.
                ExistingTenant = DbService.Database.Tenants.AdminGetTenantById(TenantId.Value);
                if (ExistingTenant != null)
                {
                    // Copies every editable column into the bound view model, so the inputs start
                    // with the stored values and the submit handlers read only NewTenant.
                    EditMode = true;
                    NewTenant = new()
                    {
                        AllowMultiRegion = ExistingTenant.AllowMultiRegion,
                        Autoload = ExistingTenant.Autoload,
                        IsAcademic = ExistingTenant.IsAcademic,
                        Description = ExistingTenant.Description,
                        MaxCases = ExistingTenant.MaxCases,
                        MaxAnalyst = ExistingTenant.MaxAnalystCount,
                        MaxUsers = ExistingTenant.MaxUserCount,
                        DisplayName = ExistingTenant.DisplayName,
                        EnablePreReleaseFeatures = ExistingTenant.PreRelease,
                        UserIds = ExistingTenant.TblUserTenants?.Select(ut => ut.UserId).ToList(),
                        Name = ExistingTenant.Name,
                        TemplateTenant = ExistingTenant.TemplateTenant,
                        TenantDisabled = ExistingTenant.TenantDisabled,
                        ExpirationDate = ExistingTenant.ExpirationDate,
                    };
                    // A tenant with no case limit gets -1 in the standalone MaxCases field, which
                    // UpdateTenant turns back into null.
                    MaxCases = ExistingTenant.MaxCases.GetValueOrDefault(-1);
                    // Assigned through the field and not the property, so that the setter's
                    // defaulting rules do not run while the stored state is loaded.
                    _hasExpirationDate = ExistingTenant.ExpirationDate.HasValue;
                    // The time zone is kept as a separate tenant setting, stored as a TimeZoneInfo
                    // id, while the dropdown works with display names. The id is translated here.
                    OldTenantSetting = DbService.Database.TenantSettings.GetTenantSetting(TenantId.Value, "MainTimeZone");
                    // With no stored setting, the dropdown shows UTC.
                    if (OldTenantSetting?.SettingValue == null)
                        SelectedTimeZone = TimeZoneInfo.Utc.DisplayName;
                    else
                    {
                        // Case-insensitive match on the id. If the stored id matches no system
                        // zone, SelectedTimeZone stays empty and the dropdown starts with nothing
                        // selected.
                        var timeZoneInfo = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(x => string.Equals(x.Id, OldTenantSetting.SettingValue, StringComparison.OrdinalIgnoreCase));
                        if (timeZoneInfo != null)
                            SelectedTimeZone = timeZoneInfo.DisplayName;
                    }
                }
                else
                    SelectedTimeZone = TimeZoneInfo.Utc.DisplayName;
            }
            // The title comes from a localized resource key, so it follows the current UI culture.
            if (EditMode)
                PageTitle = L["Admin.Tenant.EditTenant"];
            else
                PageTitle = L["Admin.Tenant.CreateNewTenant"];
        }

        /// <summary>
        /// Runs the license read after the first render so that the first render shows only the
        /// loading placeholder. Later renders skip this block.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Must run before Ready is set, so the form never renders ahead of the license
                // limit.
                PopulateLicensesFields();
                Ready = true;
                // The one-millisecond delay yields to the renderer before the state change is
                // queued on the component's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Save handler in edit mode. It checks for a duplicate name, shows the saving state,
        /// validates, and sends every editable field to TenantService.UpdateTenant. Any exception,
        /// including one thrown here on purpose, lands in the catch block, which resets Saving and
        /// shows a generic update error.
        /// </summary>
        private async Task UpdateTenant()
        {
            try
            {
                // A name clash counts only when another tenant in the Tenants list has exactly
                // this name (ordinal, case-sensitive) and the name differs from the tenant being
                // edited. If the Tenants parameter is null, the check is skipped.
                if ((Tenants?.Exists(x => x.Name == NewTenant.Name) ?? false) && (ExistingTenant?.Name != NewTenant.Name))
                {
                    MessageService.ShowError(L["Admin.Tenant.DuplicateNameNotAllowed"]);
                    return;
                }

                // Setting Saving, yielding, then re-rendering makes the Save button show its
                // loading state and disables Cancel before validation and the service call run.
                Saving = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Validate inputs
                Validator = new CreateTenantValidator();
                // The result is stored in a property, so GetValidationError can show per-field
                // messages on the next render. Those messages stay until the next submit replaces
                // the result.
                ValidatorResult = Validator.Validate(NewTenant);
                // When validation fails, no service call is made and the code drops to the shared
                // reset below, so the field messages appear with the form unlocked.
                if (ValidatorResult.IsValid)
                {
                    // Reaching this branch in edit mode needs ExistingTenant. The thrown exception
                    // is caught below and reported as an update error.
                    if (ExistingTenant == null)
                    {
                        Saving = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        throw new ArgumentNullException(nameof(ExistingTenant), "ExistingTenant is null.");
                    }
                    
                    // Translates the dropdown's display name back to a system time zone id. An
                    // empty selection sends null. A display name with no match makes First throw,
                    // and the catch block reports that.
                    string? timeZone = null;
                    if (!string.IsNullOrEmpty(SelectedTimeZone))
                        timeZone = TimeZoneInfo.GetSystemTimeZones().First(x => x.DisplayName == SelectedTimeZone).Id;

                    // Tells the service to remove a stored date only when one exists and the
                    // checkbox is now unticked. For example, a stored date plus an unticked box
                    // gives true with a null date, while no stored date plus an unticked box gives
                    // false with a null date.
                    bool clearExpirationDate = !HasExpirationDate && ExistingTenant.ExpirationDate.HasValue;

                    // Arguments go in the order of the service method's parameters; several share
                    // the same type, so reordering them would compile but send the wrong values.
                    var result = await TenantService.UpdateTenant(
                        ExistingTenant.TenantId,
                        NewTenant.DisplayName,
                        NewTenant.Description,
                        NewTenant.Autoload,
                        NewTenant.IsAcademic,
                        NewTenant.EnablePreReleaseFeatures,
                        NewTenant.TemplateTenant,
                        NewTenant.AllowMultiRegion,
                        NewTenant.MaxUsers,
                        NewTenant.MaxAnalyst,
                        MaxCases >= 0 ? MaxCases : null,
                        timeZone,
                        NewTenant.TenantDisabled,
                        HasExpirationDate ? NewTenant.ExpirationDate : null,
                        clearExpirationDate);

                    // On failure the dialog stays open and the service's own message is preferred
                    // over the localized fallback.
                    if (!result.IsSuccess)
                    {
                        Saving = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        MessageService?.ShowError(result.ErrorMessage ?? L["Admin.Tenant.ErrorUpdatingTenant"]);
                    }
                    else
                    {
                        // On success the parent gets the edited tenant's id through OnSubmit,
                        // which it can use to refresh or close the dialog.
                        await OnSubmit.InvokeAsync(ExistingTenant.TenantId);
                        result = null;
                    }
                }

                // Shared reset for the invalid-input and completed paths; the service-failure path
                // has already reset, so the extra render there does no harm.
                Saving = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Every exception unlocks the form before the message is shown, so the user can
                // retry.
                Saving = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService?.ShowError(L["Admin.Tenant.ErrorUpdatingTenant"], ex);
            }
        }

        /// <summary>
        /// Create a new Tenant from the passed in information
        /// </summary>
        private async Task CreateNewTenant()
        {
            // Mirrors UpdateTenant, with a stricter duplicate check and error-code-specific
            // messages. Both the early duplicate return and validation failure leave the dialog
            // open.
            try
            {
                // In create mode any exact name match in the supplied list blocks the save before
                // the saving state is shown.
                if (Tenants?.Exists(x => x.Name == NewTenant.Name) ?? false)
                {
                    MessageService.ShowError(L["Admin.Tenant.DuplicateNameNotAllowed"]);
                    return;
                }

                Saving = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Validate inputs
                Validator = new CreateTenantValidator();
                ValidatorResult = Validator.Validate(NewTenant);
                if (ValidatorResult.IsValid)
                {
                    // Validation is expected to reject empty names already. These guards make sure
                    // CreateTenant never gets a null name, and a null would be caught below as a
                    // creation error.
                    ArgumentNullException.ThrowIfNull(NewTenant.Name);
                    ArgumentNullException.ThrowIfNull(NewTenant.DisplayName);
                    // Only name, display name, description, the three limits, time zone and
                    // expiration are sent here. The time zone comes from NewTenant.TimeZone, which
                    // HandleTimeZoneChanged fills when a dropdown choice is made.
                    var result = await TenantService.CreateTenant(
                        NewTenant.Name,
                        NewTenant.DisplayName,
                        NewTenant.Description,
                        NewTenant.MaxAnalyst,
                        NewTenant.MaxUsers,
                        MaxCases >= 0 ? MaxCases : null,
                        NewTenant.TimeZone,
                        HasExpirationDate ? NewTenant.ExpirationDate : null);

                    if (!result.IsSuccess)
                    {
                        Saving = false;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);

                        // Known service error codes map to specific localized messages. Any other
                        // code falls back to the service's message or a generic one.
                        if (result.ErrorCode == "DUPLICATE_NAME")
                        {
                            MessageService?.ShowError(L["Admin.Tenant.ExistingTenantSameName"]);
                        }
                        else if (result.ErrorCode == "LICENSE_LIMIT_REACHED")
                        {
                            MessageService?.ShowError(L["Admin.Tenant.TenantLimitReached"]);
                        }
                        else
                        {
                            MessageService?.ShowError(result.ErrorMessage ?? L["Admin.Tenant.TenantNotCreated"]);
                        }
                    }
                    else
                    {
                        // Successfully created
                        var newTenant = result.Tenant;

                        // Add tenant to current user's list
                        if (newTenant != null)
                        {
                            // Links the new tenant to the signed-in user, so the creator can reach
                            // it straight away. This runs only when the service returned the
                            // tenant object.
                            DbService.Database.UserTenants.AddTenantToUser(newTenant.TenantId, ApplicationState.GetCurrentUserId());
                            MessageService?.ShowSuccess(L["Admin.Tenant.TenantCreatedSuccess", newTenant.DisplayName]);
                        }

                        // OnSubmit is raised even when the service reports success without a
                        // tenant, and in that case it carries Guid.Empty.
                        await OnSubmit.InvokeAsync(newTenant?.TenantId ?? Guid.Empty);
                        result = null;
                    }
                }

                Saving = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Unlocks the form and shows the creation error together with the exception,
                // whether it came from the guards, the service or the user link.
                Saving = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService?.ShowError(L["Admin.Tenant.ErrorCreatingTenant"], ex);
            }
        }

        /// <summary>
        /// Gets the validation message for the given property
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        /// <returns>Message or Empty String</returns>
        private string GetValidationError(string propertyName)
        {
            // Returns the first validation message for the property name used by FluentValidation,
            // for example "Name" or "DisplayName". It returns null when the name is blank, when no
            // validation has run yet, or when that property has no error, and the input then shows
            // no message.
            if (!string.IsNullOrWhiteSpace(propertyName))
            {
                if (ValidatorResult?.Errors?.Any() == true)
                {
                    var error = ValidatorResult.Errors.FirstOrDefault(x => x.PropertyName == propertyName);
                    return error?.ErrorMessage;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles the TimeZoneChanged
        /// </summary>
        /// <param name="timeZone">Display name of the selected time zone</param>
        private void HandleTimeZoneChanged(string timeZone)
        {
            // An empty selection maps to the UTC id, not to null, so CreateNewTenant always gets a
            // time zone once the dropdown has been changed.
            if (string.IsNullOrEmpty(timeZone))
            {
                NewTenant.TimeZone = TimeZoneInfo.Utc.Id;
                return;
            }

            // The dropdown items come from the same GetSystemTimeZones list, so a selected display
            // name is normally found. First would throw if it were not.
            NewTenant.TimeZone = TimeZoneInfo.GetSystemTimeZones().First(x => x.DisplayName == timeZone).Id;
        }

        /// <summary>
        /// Reads the TenantManager License fields
        /// </summary>
        private void PopulateLicensesFields()
        {
            // Reads an integer custom field from the license and falls back to 2 when the field is
            // absent.
            MaxTenantCount = LicenseHelper.GetCustomFieldAsInt("MaxTenants") ?? 2;
        }

        /// <summary>
        /// Formats a DateTime using the current tenant's culture.
        /// </summary>
        private string FormatDate(DateTime dateTime)
        {
            // The format follows the current tenant's culture, not the browser's. With no current
            // tenant, it falls back to "en-US".
            var tenantId = ApplicationState?.GetCurrentTenantId();
            var cultureName = tenantId.HasValue
                ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US";
            // The "d" specifier gives the culture's short date pattern, for example month/day/year
            // under en-US.
            var culture = CultureInfo.GetCultureInfo(cultureName);
            return dateTime.ToString("d", culture);
        }

        /// <summary>
        /// Top-level render: the dialog is always shown, its built-in close button is hidden, and
        /// closing is forwarded to the parent through OnClose. Header, body and footer are passed
        /// as render fragments, so each one re-renders from current state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "40%");
            builder.AddComponentParameter(2, "MinWidth", "750px");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(6, "Header", (RenderFragment)BuildHeader);
            builder.AddAttribute(7, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(8, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows PageTitle, which reflects the mode chosen in OnInitialized.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, PageTitle);
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the form in an AuthorizeView using the "ManageTenantsPolicy" policy. Only the
        /// Authorized fragment is supplied, so users who fail the policy see an empty body while
        /// the footer buttons still render.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "ManageTenantsPolicy");
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildForm));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            // Until OnAfterRenderAsync sets Ready, only a loading indicator is shown. Its sequence
            // numbers (0 to 3) do not overlap the form's numbers from 10 upward, so the diff
            // treats the two branches as different content.
            if (!Ready)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-h-full tw-items-center tw-justify-center tw-overflow-y-auto");
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.AddComponentParameter(3, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-overflow-y-auto");

            // Name
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-w-full");
            // The name is fixed once created: the input is disabled in edit mode and gets focus
            // only in create mode.
            builder.OpenComponent<ValdetorSimpleInputText>(14);
            builder.AddComponentParameter(15, "LabelText", L["Label.Name"].Value);
            builder.AddComponentParameter(16, "PlaceHolderText", L["Label.Name"].Value);
            // The message appears only after a submit has produced a validation result for "Name".
            builder.AddComponentParameter(17, "ValidationMessage", GetValidationError("Name"));
            builder.AddComponentParameter(18, "FocusOnRender", !EditMode);
            builder.AddComponentParameter(19, "disabled", EditMode);
            builder.AddComponentParameter(20, "Value", NewTenant.Name);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewTenant.Name = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Display name
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-w-full");
            builder.OpenComponent<ValdetorSimpleInputText>(24);
            builder.AddComponentParameter(25, "LabelText", L["Admin.Tenant.DisplayName"].Value);
            builder.AddComponentParameter(26, "PlaceHolderText", L["Admin.Tenant.DisplayName"].Value);
            builder.AddComponentParameter(27, "ValidationMessage", GetValidationError("DisplayName"));
            builder.AddComponentParameter(28, "Value", NewTenant.DisplayName);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewTenant.DisplayName = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Limits
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-flex-1");
            // Each number input writes straight into the view model through ValueChanged, so a
            // submit sees the latest typed values without a separate sync step.
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(34);
            builder.AddComponentParameter(35, "LabelText", L["Admin.Tenant.MaxAnalyst"].Value);
            builder.AddComponentParameter(36, "Value", NewTenant.MaxAnalyst);
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<int>(this, value => NewTenant.MaxAnalyst = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(40);
            builder.AddComponentParameter(41, "LabelText", L["Admin.Tenant.MaxUsers"].Value);
            builder.AddComponentParameter(42, "Value", NewTenant.MaxUsers);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<int>(this, value => NewTenant.MaxUsers = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-flex-1");
            // Bound to the standalone MaxCases and not to NewTenant. A negative entry such as the
            // default -1 is saved as no case limit (null).
            builder.OpenComponent<ValdetorSimpleInputNumber<int>>(46);
            builder.AddComponentParameter(47, "LabelText", L["Admin.Tenant.MaxAllowedCases"].Value);
            builder.AddComponentParameter(48, "Value", MaxCases);
            builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<int>(this, value => MaxCases = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // Time zone
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-w-full");
            // Items and SelectedItem are display names. The change handler updates
            // SelectedTimeZone, which edit mode uses, and NewTenant.TimeZone through
            // HandleTimeZoneChanged, which create mode uses.
            builder.OpenComponent<ValdetorDropdownTextSingle>(52);
            builder.AddComponentParameter(53, "LabelText", L["Admin.Tenant.TimeZone"].Value);
            builder.AddComponentParameter(54, "Items", TimeZones);
            builder.AddComponentParameter(55, "SelectedItem", SelectedTimeZone);
            builder.AddComponentParameter(56, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, value =>
            {
                SelectedTimeZone = value;
                HandleTimeZoneChanged(value);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Description
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "tw-flex-1");
            builder.OpenComponent<ValdetorSimpleInputTextArea>(59);
            builder.AddComponentParameter(60, "Rows", (int?)3);
            builder.AddComponentParameter(61, "LabelText", L["Label.Description"].Value);
            builder.AddComponentParameter(62, "PlaceHolderText", L["Admin.Tenant.DescriptionPlaceholder"].Value);
            builder.AddComponentParameter(63, "Value", NewTenant.Description);
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewTenant.Description = value));
            builder.CloseComponent();
            builder.CloseElement();

            // The academic checkbox renders only when this static flag is true. Otherwise
            // IsAcademic keeps its loaded or default value.
            if (CyraNexStaticInfo.IsValdetorSass)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "tw-w-full");
                builder.OpenComponent<ValdetorSimpleInputCheckbox>(67);
                builder.AddComponentParameter(68, "LabelText", L["Admin.Tenant.Academic"].Value);
                builder.AddComponentParameter(69, "Value", NewTenant.IsAcademic);
                builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewTenant.IsAcademic = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "tw-w-full");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(73);
            builder.AddComponentParameter(74, "LabelText", L["Admin.Tenant.EnablePreRelease"].Value);
            builder.AddComponentParameter(75, "Value", NewTenant.EnablePreReleaseFeatures);
            builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewTenant.EnablePreReleaseFeatures = value));
            builder.CloseComponent();
            builder.CloseElement();

            // Expiration
            builder.OpenElement(77, "div");
            // The expiration panel is always present. The quick-pick buttons and the date input
            // appear only while HasExpirationDate is true.
            builder.AddAttribute(78, "class", "tw-w-full tw-mt-4 tw-p-4 tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded-lg");

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "tw-font-semibold tw-text-blue-800 tw-mb-2");
            builder.AddMarkupContent(81, "<i class=\"fas fa-calendar-alt tw-mr-2\"></i>");
            builder.AddContent(82, L["Admin.Tenant.TenantExpiration"].Value);
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-2");
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(85);
            builder.AddComponentParameter(86, "LabelText", L["Admin.Tenant.SetExpirationDate"].Value);
            builder.AddComponentParameter(87, "Value", HasExpirationDate);
            // Goes through the HasExpirationDate setter, so ticking fills in a default date and
            // unticking clears it before the next render.
            builder.AddComponentParameter(88, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => HasExpirationDate = value));
            builder.CloseComponent();
            builder.CloseElement();

            if (HasExpirationDate)
            {
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "tw-flex tw-flex-wrap tw-gap-2 tw-mb-3");
                // Each button gets its own region key, so the fixed inner sequence numbers in
                // AddExpirationButton do not clash among the four buttons.
                AddExpirationButton(builder, 91, 1, "Admin.Tenant.1Month");
                AddExpirationButton(builder, 92, 3, "Admin.Tenant.3Months");
                AddExpirationButton(builder, 93, 6, "Admin.Tenant.6Months");
                AddExpirationButton(builder, 94, 12, "Admin.Tenant.1Year");
                builder.CloseElement();

                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "tw-w-full tw-max-w-xs");
                builder.OpenComponent<ValdetorSimpleInputDate>(97);
                builder.AddComponentParameter(98, "LabelText", L["Admin.Tenant.ExpiresOn"].Value);
                // Bound through ExpirationDateValue, so the input shows the three-month fallback
                // whenever the model date is null.
                builder.AddComponentParameter(99, "Value", ExpirationDateValue);
                builder.AddComponentParameter(100, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => ExpirationDateValue = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "tw-text-xs tw-text-blue-700 tw-mt-2");
            // The summary line shows the formatted date only when both the checkbox is ticked and
            // a date is set. In every other case it shows the no-expiration text.
            if (HasExpirationDate && NewTenant.ExpirationDate.HasValue)
            {
                builder.OpenElement(103, "span");
                builder.AddContent(104, L["Admin.Tenant.AutoDisabledOn", FormatDate(NewTenant.ExpirationDate.Value)].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(105, "span");
                builder.AddContent(106, L["Admin.Tenant.NoExpiration"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // Access control
            if (EditMode)
            {
                // Disabling a tenant is offered only in edit mode, and only UpdateTenant sends
                // TenantDisabled.
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "tw-w-full tw-mt-4 tw-p-4 tw-bg-yellow-50 tw-border tw-border-yellow-200 tw-rounded-lg");

                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "tw-font-semibold tw-text-yellow-800 tw-mb-2");
                builder.AddMarkupContent(111, "<i class=\"fas fa-exclamation-triangle tw-mr-2\"></i>");
                builder.AddContent(112, L["Admin.Tenant.TenantAccessControl"].Value);
                builder.CloseElement();

                builder.OpenComponent<ValdetorSimpleInputCheckbox>(113);
                builder.AddComponentParameter(114, "LabelText", L["Admin.Tenant.DisableTenant"].Value);
                builder.AddComponentParameter(115, "Value", NewTenant.TenantDisabled);
                builder.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => NewTenant.TenantDisabled = value));
                builder.CloseComponent();

                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "tw-text-xs tw-text-yellow-700 tw-mt-2");
                builder.AddContent(119, L["Admin.Tenant.DisableTenantWarning"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one quick-pick button. The region scopes the sequence numbers 0 to 4, and the
        /// click handler captures months, so each button sets its own offset through
        /// SetExpirationMonths.
        /// </summary>
        private void AddExpirationButton(RenderTreeBuilder builder, int key, int months, string textKey)
        {
            builder.OpenRegion(key);
            builder.OpenElement(0, "button");
            // type="button" keeps the click from acting as a form submit if the dialog is ever
            // placed inside a form element.
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "tw-px-3 tw-py-1 tw-text-sm tw-bg-blue-100 tw-text-blue-700 tw-rounded hover:tw-bg-blue-200");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetExpirationMonths(months)));
            builder.AddContent(4, L[textKey].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            // Cancel calls OnClose and is disabled while a save is running, so the dialog cannot
            // be closed partway through a save.
            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
            builder.AddComponentParameter(4, "Disabled", Saving);
            builder.AddComponentParameter(5, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(6, "ButtonClassColor", "danger");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Cancel"].Value)));
            builder.CloseComponent();

            // Only one Save button is rendered, wired to the handler for the current mode. The two
            // branches use separate sequence numbers (8 to 11 and 12 to 15).
            if (EditMode)
            {
                builder.OpenComponent<SuperButton>(8);
                // Loading follows Saving, which the submit handlers set and clear around
                // validation and the service call.
                builder.AddComponentParameter(9, "Loading", Saving);
                builder.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateTenant));
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Save"].Value)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SuperButton>(12);
                builder.AddComponentParameter(13, "Loading", Saving);
                builder.AddComponentParameter(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewTenant));
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Save"].Value)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
