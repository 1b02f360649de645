using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Roles;
using valdetor.Super.Components.Toast;

namespace valdetor.Studio.Shared.Pages.ValdetorApps;

/// <summary>
/// Represents a card component for displaying information about an application.
/// </summary>
public partial class AppCard
{
    /// <summary>
    /// Application state
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Localization for text based on language of the user
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Gets or sets the application object associated with the current instance.
    /// </summary>
    /// <value>
    /// The application object of type TblApp.
    /// </value>
    [Parameter]
    public required TblApp App { get; set; }

    /// <summary>
    /// Gets or sets the event callback triggered when the self-assigning button on the app card is
    /// clicked.
    /// </summary>
    /// <value>
    /// <see cref="EventCallback{TValue}" /> representing the callback method to be invoked when self-assigning an app.
    /// </value>
    [Parameter]
    public required EventCallback<TblApp> OnAssignSelfToApp { get; set; }

    /// <summary>
    /// Gets or sets the callback triggered when opens the dialog for assigning a user to an app.
    /// </summary>
    /// <value>
    /// Represents the callback for assigning a user to an app.
    /// </value>
    [Parameter]
    public required EventCallback<TblApp> OnOpenAssignUserDialog { get; set; }

    /// <summary>
    /// Event callback triggered when the user edits an app.
    /// </summary>
    /// <remarks>
    /// This event callback is triggered when the user edits an app. It is typically used to pass the edited app to the parent component for further handling or updating.
    /// </remarks>
    /// <example>
    /// Here is an example of how to use the OnEditApp event callback:
    /// <code>
    /// &lt;AppCard App="@myApp" OnEditApp="@HandleEditApp" /&gt;
    ///
    /// private void HandleEditApp(App editedApp)
    /// {
    ///     // Update the app in the database or perform any other necessary actions
    ///     UpdateApp(editedApp);
    /// }
    /// </code>
    /// </example>
    [Parameter]
    public required EventCallback<TblApp> OnOpenEditAppDialog { get; set; }

    /// <summary>
    /// Gets or sets an event callback that is invoked when the user wants to navigate to an app.
    /// </summary>
    /// <value>
    /// An <see cref="EventCallback{TValue}" /> that takes an instance of the <see cref="App" /> class as a parameter.
    /// </value>
    /// <remarks>
    /// This event callback is triggered when the user wants to navigate to a specific app. The callback receives an
    /// instance of the <see cref="App" /> class, which contains information about the selected app.
    /// </remarks>
    [Parameter]
    public required EventCallback<TblApp> OnGoToApp { get; set; }

    /// <summary>
    /// Gets or sets the event callback that is triggered when an app is deleted.
    /// </summary>
    /// <value>
    /// The event callback that handles the deletion of an app.
    /// </value>
    [Parameter]
    public required EventCallback<TblApp> OnDeleteApp { get; set; }

    /// <summary>
    /// Service for database operations
    /// </summary>
    [Inject]
    public required ValdetorDbService DbService { get; set; }

    /// <summary>
    /// Service for displaying messages and notifications
    /// </summary>
    [Inject]
    public required MessageService MessageService { get; set; }

    /// <summary>
    /// Gets or sets the array of AppPermissions to be displayed on the app card.
    /// </summary>
    /// <value>
    /// The array of AppPermissions.
    /// </value>
    public AppPermission[] AppPermissions { get; private set; } = Array.Empty<AppPermission>();

    /// <summary>
    /// The maximum number of AppPermissions to display on the app card.
    /// </summary>
    /// <remarks>
    /// This property specifies the limit on the number of AppPermissions that can be displayed.
    /// Any additional AppPermissions beyond this limit will be displayed as "+X".
    /// </remarks>
    /// <value>
    /// The default value is 8.
    /// </value>
    public int SkipAmount { get; set; } = 8;

    /// <summary>
    /// Gets or sets the ValdetorDropdown reference.
    /// </summary>
    /// <value>The ValdetorDropdown reference.</value>
    public ValdetorDropdown? ValdetorDropdownRef { get; set; }

    /// <summary>
    /// Invoked when the component is initialized.
    /// This method is called once when the component is first created.
    /// It can be used to perform actions that need to happen before the component is rendered.
    /// Any code placed here will be executed on the server before the component is sent to the client.
    /// </summary>
    protected override void OnInitialized()
    {
        // Read once at initialization; if the parent later passes a different App or its
        // permissions change, the avatars are not recomputed.
        AppPermissions = App.GetAppPermissions();
    }

    /// <summary>
    /// Determines whether the specified app is highlighted as the current app.
    /// </summary>
    /// <returns>Always false; no app card is highlighted.</returns>
    private bool IsCurrentApp(TblApp? app)
    {
        return false;
    }

    /// <summary>
    /// Retrieves the image URL or thumbnail base64 encoded image for a given app.
    /// </summary>
    /// <returns>
    /// If the app has a thumbnail base64 encoded image, it returns the thumbnail base64 encoded image.
    /// If the app does not have a thumbnail base64 encoded image, it returns the image URL.
    /// </returns>
    private string GetAppImage(TblApp? app)
    {
        // With no thumbnail the tenant logo is shown instead, and the markup adds padding around
        // it.
        if (string.IsNullOrWhiteSpace(app.Thumbnail))
        {
            return ApplicationState.LogoUrl;
        }

        // Stored thumbnails may be bare base64 or a full data URL. Bare values get a PNG prefix;
        // uploads from this card already carry "data:image/jpeg;base64," and pass through
        // unchanged.
        if (!app.Thumbnail.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            return "data:image/png;base64," + app.Thumbnail;
        }

        return app.Thumbnail;
    }

    /// <summary>
    /// Handles the removal of the thumbnail from an app test in the database.
    /// </summary>
    /// <remarks>
    /// This method is called when the user initiates the removal of the thumbnail from an app test in the valdetorBI system.
    /// </remarks>
    /// <param name="app">The tblApp instance representing the app test.</param>
    /// <returns>An asynchronous task representing the operation.</returns>
    private async Task HandleRemoveThumbnail(TblApp? app)
    {
        try
        {
            if (ValdetorDropdownRef != null)
            {
                await ValdetorDropdownRef.HandleSelect();
            }

            // Passing null clears the stored thumbnail; the card then falls back to the logo and
            // the menu offers upload again instead of remove.
            await DbService.Database.MindizeApps.UpdateThumbnail(app.AppId, null);
            app.Thumbnail = null;
            MessageService.ShowToast(new ToastMessage { Content = "App thumbnail removed!" });
            // Needed because the menu's remove/upload choice and the image both depend on
            // App.Thumbnail, which changed outside a parameter update.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Handles the change event of the upload thumbnail input.
    /// </summary>
    /// <param name="e">The event arguments.</param>
    /// <param name="app">The tblApp instance representing the current app.</param>
    /// <remarks>
    /// This method is used to handle the change event of the upload thumbnail input.
    /// It checks the file size, name, and extension of the uploaded file.
    /// If the file is valid, it resizes the image and converts it to a base64 string.
    /// The base64 string is then passed to the database service to update the thumbnail of the app.
    /// If the operation is successful, a toast notification is displayed.
    /// </remarks>
    private async Task HandleOnUploadThumbnail(InputFileChangeEventArgs e, TblApp app)
    {
        try
        {
            if (e.File != null)
            {
                var file = e.File;
                // 10 * 1024 * 1024 = 10,485,760 bytes; the check runs before any bytes are read,
                // so oversized files are rejected without being streamed.
                if (file.Size > 10 * 1024 * 1024)
                {
                    MessageService.ShowWarning("Unsupported file size. Maximum allowed size is 10MB.");
                    return;
                }

                if (string.IsNullOrEmpty(file.Name))
                {
                    MessageService.ShowWarning("File name cannot be empty.");
                    return;
                }

                var fileExtension = Path.GetExtension(file.Name);
                // Checked against the extension taken from the name only; the browser-side accept
                // filter can be bypassed, so this is the server-side gate. A name with no
                // extension yields an empty string, which fails the match.
                var extensionsPattern = new Regex(@"\.(jpeg|png|jpg)$", RegexOptions.IgnoreCase);
                
                if (!extensionsPattern.IsMatch(fileExtension))
                {
                    MessageService.ShowWarning("Unsupported file type. Only JPEG, PNG, and JPG are allowed.");
                    return;
                }

                // Re-encodes to JPEG within a 250x250 box, so whatever PNG or JPEG was chosen, the
                // stored value is always a JPEG data URL of bounded size rather than the original
                // file bytes.
                var resizedImage = await file.RequestImageFileAsync("image/jpeg", 250, 250);
                // Sized from the resized file's reported Size; ReadExactlyAsync throws if the
                // stream ends before the buffer is filled, which lands in the catch and shows an
                // error instead of storing a truncated image.
                var imageBytes = new byte[resizedImage.Size];
                await resizedImage.OpenReadStream().ReadExactlyAsync(imageBytes);
                var base64Image = "data:image/jpeg;base64," + Convert.ToBase64String(imageBytes);

                // The dropdown is toggled before the database write so the menu closes while the
                // upload is saved.
                if (ValdetorDropdownRef != null)
                {
                    await ValdetorDropdownRef.HandleSelect();
                }

                // The database is updated first and the in-memory app only afterwards, so a failed
                // write leaves the card showing the old thumbnail and the error toast.
                await DbService.Database.MindizeApps.UpdateThumbnail(app.AppId, base64Image);
                app.Thumbnail = base64Image;
                MessageService.ShowToast(new ToastMessage { Content = "App thumbnail uploaded successfully!" });
                // Toggled a second time after the save and toast.
                if (ValdetorDropdownRef != null)
                {
                    await ValdetorDropdownRef.HandleSelect();
                }
            }
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    private bool AllowedToAdd(TblApp app)
    {
        var allowedRoles = new List<ValdetorRole>
        {
            ValdetorRole.Administrator,
            ValdetorRole.TenantAdmin
        };
        // Only administrators and tenant administrators can qualify at all; any other role gets
        // false.
        if (ApplicationState.GetCurrentRole().IsCurrentRoleOneOf(allowedRoles))
        {
            // An app with no permission rows can always be added to by an allowed role.
            if (app.TblAppPermissions == null || app.TblAppPermissions.Count == 0)
            {
                return true;
            }

            // True unless the current user is already an owner of this app.
            return !app.TblAppPermissions.Any(x => x.UserId == ApplicationState.GetCurrentUserId() && x.IsOwner);
        }

        return false;
    }

    /// <summary>
    /// Builds the tooltip for the "+X" badge, one "name - role" line per permission beyond the
    /// first SkipAmount entries.
    /// </summary>
    private string GetOverflowAppPermissions(IEnumerable<AppPermission> appPermissions)
    {
        var sb = new StringBuilder();

        foreach (var appPermission in appPermissions)
        {
            sb.AppendLine($"{appPermission.DisplayName} - {appPermission.RoleAlias}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Formats a DateTime value to display only the date in the culture-specific format.
    /// </summary>
    /// <param name="dateTime">The DateTime value to format.</param>
    /// <returns>A string representation of the date in the culture-specific format.</returns>
    private string FormatDate(DateTime dateTime)
    {
        // With no application state or no tenant, dates fall back to en-US formatting.
        var tenantId = ApplicationState?.GetCurrentTenantId();
        var culture = CultureInfo.GetCultureInfo(
            tenantId.HasValue
                ? GetFormatHelper.GetTenantDateTimeFormatCode(tenantId.Value)
                : "en-US");

        // "d" is the short date pattern, e.g. 3/14/2024 under en-US.
        return dateTime.ToString("d", culture);
    }
}
