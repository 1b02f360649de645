/*
 * Blazor page, behind the "ManageTenantsPolicy" authorization policy, that collects name/value
 * secret pairs entered by the user and saves them as JSON in tenant storage. The user adds entries
 * with AddNewField. HandleSubmit rejects any blank entry, then builds a UserSecrets payload with
 * the additional info, the current tenant name and the user id. It serializes the payload and
 * writes it under a timestamped name. The Submitted, SubmittingData and SubmitComplete flags track
 * the submit's progress. Failures are logged and shown through MessageService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Website.Pages.Secrets;
using valdetor.Shared.Services;
using valdetor.Engine.Storage;

namespace valdetor.Studio.Shared.Pages.Secrets;

[Authorize(Policy = "ManageTenantsPolicy")]
[Route("/secrets")]
public partial class UserSecretsUploader : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    public List<UserSecretField> UserSecrets { get; set; }

    public UserSecrets UserSecretsPayload { get; set; }
    public string AdditinalInfo { get; set; }

    public bool SubmitComplete { get; set; }
    public bool SubmittingData { get; set; }
    public bool Submitted { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }


    [Inject]
    private ILogger<UserSecretsUploader> Log { get; set; }

    [Inject]
    public required NavigationManager Navigator { get; set; }

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }



    /// <summary>
    /// Appends an empty entry for the user to fill in; HandleSubmit refuses to save while any entry
    /// is still blank.
    /// </summary>
    private void AddNewField()
    {
        UserSecrets.Add(new UserSecretField());
    }

    /// <summary>
    /// AddNewField and HandleSubmit both read UserSecrets without a null check, so the list must be
    /// created here first.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            UserSecrets = new List<UserSecretField>();
        }
        catch(Exception error)
        {
            Log.LogError(error, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(error);
        }
    }


    public async Task HandleSubmit()
    {
        // An empty list passes this check, so a payload with no secrets can still be saved.
        if (UserSecrets.Any(x => String.IsNullOrWhiteSpace(x.Name) || String.IsNullOrWhiteSpace(x.Value))) {
            MessageService.ShowError(L["Secrets.FillOutAllFields"]);
            return;
        }

        try
        {
            // Set before any work so the markup swaps the entry form for the progress view; it is
            // reset if the submit fails.
            Submitted = true;

            // Duplicate names make ToDictionary throw ArgumentException; the catch shows it as an
            // error and resets Submitted, so the form reappears for correction.
            UserSecretsPayload = new UserSecrets()
            {
                AdditionalInfo = AdditinalInfo,
                Secrets = UserSecrets.ToDictionary(x => x.Name, v => v.Value),
                TenantName = ApplicationState.GetCurrentTenantName(),
                UploadedByUserId = $"{ApplicationState.GetCurrentUserId()}"
            };

            var now = DateTime.Now;
            var tenantName = ApplicationState.GetCurrentTenantName();

            // Month, day, hour, minute and second are padded to two digits, so hour 9 becomes
            // "09". Two submits in the same second for one tenant produce the same name.
            var name = $"usersecrets/{now.Year}-{now.Month:00}-{now.Day:00}-{now.Hour:00}-{now.Minute:00}-{now.Second:00}-{ApplicationState.GetCurrentTenantName()}_usersecrets.json";

            SubmittingData = true;

            // A null storage throws here, and the catch below resets the flags.
            var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
            if (tenantStorage == null)
                throw new ArgumentNullException("tenantStorage is null");

            var content = JsonSerializer.Serialize(UserSecretsPayload);

            tenantStorage.SaveText(tenantName, name, content);

            // Keeps the progress state showing for one second before SubmitComplete is set.
            await Task.Delay(1000);

            SubmittingData = false;
            SubmitComplete = true;
        }
        catch(Exception error)
        {
            // Clearing both flags returns the page to the entry form with its fields kept.
            Submitted = false;
            SubmittingData = false;
            Log.LogError(error, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(error);
        }
    }
}
