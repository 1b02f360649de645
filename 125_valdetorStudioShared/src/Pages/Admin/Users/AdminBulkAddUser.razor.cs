/*
 * Turns a CSV file of people into accounts and tenant memberships for the current tenant, inside a
 * modal that shows a preview, a progress view and a results view. On first render the file is
 * parsed into ImportedUserObject rows. Each row is validated, flagged as invalid or duplicate, and
 * given a display name and a random default password. The rows are then sorted into ValidUsers,
 * and licence tallies are computed against the tenant limits passed in by the parent. Submit
 * checks those limits before ImportUsers creates each remaining row in turn through CreateUser,
 * then optionally emails each created user a link built from Identity tokens. All UI is built by
 * hand in BuildRenderTree from six SuperDialog instances whose visibility flags are the
 * component's own properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.IO.Csv;
using valdetor.IdentityAuthentication.Models;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Email;
using valdetor.Email.TemplateGenerator;
using valdetor.Email.TemplateModels;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
	/// <summary>
	/// Code-only Blazor component: there is no markup file content here, so every element and
	/// sequence number comes from the render methods in the Rendering region.
	/// </summary>
	public class AdminBulkAddUser : ComponentBase
	{
        #region Services

        /// <summary>
        /// Cascaded from an ancestor; supplies the current tenant, the per-role licence check used
        /// before import, and the tenant display name put into welcome emails.
        /// </summary>
        [CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		/// <summary>
		/// Not injected: it stays null until CreateIdentityUser resolves it from ServiceProvider,
		/// and GenerateConfirmationLink then depends on that stored instance, so invites can only
		/// be built after at least one identity creation ran in this component.
		/// </summary>
		public UserManager<ApplicationUser> UserManager { get; set; }

		[Inject]
		public required ValdetorDbService DbService { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required NavigationManager Navigator { get; set; }

		[Inject]
		public required ActionLogScopedService ActionLogService { get; set; }

		[Inject]
		public required ILogger<AdminBulkAddUser> Logger { get; set; }

		/// <summary>
		/// Used to resolve UserManager&lt;ApplicationUser&gt; on demand inside CreateIdentityUser
		/// instead of through a property injection.
		/// </summary>
		[Inject]
		public required IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Localizer for every visible label; keys such as "Admin.Users.Import" are looked up at
        /// render time.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
		#endregion

		#region Parameters

		/// <summary>
		/// Path of the uploaded CSV, read once on the first render; a blank value shows an error
		/// and nothing is parsed.
		/// </summary>
		[Parameter]
		public string FilePath { get; set; }

		/// <summary>
		/// Raised with no argument both when an import run finds nothing to import and when the
		/// Finish button on the results view is clicked.
		/// </summary>
		[Parameter]
		public EventCallback<int> OnSuccess { get; set; }

		/// <summary>
		/// Raised by the Cancel button and by the main dialog's close handler through
		/// HandleCloseDialog.
		/// </summary>
		[Parameter]
		public EventCallback OnCancel { get; set; }
		
		/// <summary>
		/// Baseline analyst count already in the tenant; SetAnalystCount adds the file's importable
		/// analyst rows on top of it.
		/// </summary>
		[Parameter]
		public int CurrentTenantAnalystUserCount { get; set; }

		/// <summary>
		/// Analyst limit compared with ValidAnalystsCount in Submit and in the header counter;
		/// equal to the limit is allowed.
		/// </summary>
		[Parameter]
		public int CurrentTenantMaxAnalystCount { get; set; }

		/// <summary>
		/// Baseline plain-user count; SetUserCount adds the file's importable "user" rows to it.
		/// </summary>
		[Parameter]
		public int CurrentTenantUserCount { get; set; }

		/// <summary>
		/// Plain-user limit; Submit blocks only when ValidUserCount is strictly greater.
		/// </summary>
		[Parameter]
		public int CurrentTenantMaxUserCount { get; set; }
		#endregion

		#region Properties

		/// <summary>
		/// Becomes true after the first-render load finishes, whether it succeeded or hit the catch
		/// block, and switches the body from the loading indicator to the table.
		/// </summary>
		public bool Loaded { get; private set; }

		public List<UserObject> ImportedUsers { get; private set; } = new List<UserObject>();

		/// <summary>
		/// Holds every parsed row, including ones flagged InvalidUser or Duplicate, so the preview
		/// can show them; ImportUsers strips the flagged rows from this same list before creating
		/// accounts.
		/// </summary>
		public List<ImportedUserObject> ValidUsers { get; private set; } = new List<ImportedUserObject>();

		/// <summary>
		/// The three result lists are replaced with fresh lists at the start of every import run,
		/// so they only describe the latest run.
		/// </summary>
		public List<ImportedUserObject> SuccessfullyImportedUsers { get; private set; } = new List<ImportedUserObject>();

		/// <summary>
		/// Each failed row is paired with the exceptions that explain it; the list is shown through
		/// AddFailedUserList.
		/// </summary>
		public List<(ImportedUserObject, List<Exception>)> FailedImportedUsers { get; private set; } = new List<(ImportedUserObject, List<Exception>)>();

		/// <summary>
		/// Users whose account was created but whose welcome email threw; each carries the single
		/// caught exception.
		/// </summary>
		public List<(ImportedUserObject, List<Exception>)> UnsuccessfulEmailedUsers { get; private set; } = new List<(ImportedUserObject, List<Exception>)>();

		/// <summary>
		/// Row whose validation messages are shown in dialog 1; set by ViewError and cleared by
		/// CloseError together with ViewErrorDialog.
		/// </summary>
		public ImportedUserObject ErrorUser { get; private set; }

		public bool ViewErrorDialog { get; private set; }

		/// <summary>
		/// Guards ImportUsers against running twice. While true it selects the progress view,
		/// disables Cancel and puts the Import button into its loading state.
		/// </summary>
		public bool ImportingUsers { get; private set; }

		/// <summary>
		/// Text under the spinner in BuildImportProgress, such as "Importing 3 of 10"; cleared when
		/// a run ends.
		/// </summary>
		public string CurrentLoadingStatus { get; private set; }

		public TblTenant CurrentTenant { get; private set; }

		/// <summary>
		/// Defaults to on; read once per import run after all accounts are created, and toggled
		/// from the header switch.
		/// </summary>
		public bool SendWelcomeEmail { get; set; } = true;

		/// <summary>
		/// Loaded on first render; CreateUser takes each row's RoleId from here by exact role name.
		/// </summary>
		public IEnumerable<TblRole> DBRoles { get; private set; }

		/// <summary>
		/// Once true, the body shows the results summary and the import footer disappears; nothing
		/// in this component sets it back.
		/// </summary>
		public bool ShowResultUI { get; private set; }

		public bool SuccessfullyImportedUserDialogVisible { get; private set; }

		public bool UnSuccessfullyImportedUserDialogVisible { get; private set; }

		/// <summary>
		/// Exceptions of one failed row, shown as a table in dialog 5 by BuildExceptionsBody.
		/// </summary>
		public List<Exception> CurrentExceptions { get; private set; }

		public bool UserExceptionsVisible { get; private set; }
		public bool ShowFailedEmailDialogVisible { get; private set; }
		/// <summary>
		/// Projected plain-user total (file rows plus CurrentTenantUserCount), recomputed whenever
		/// rows are removed.
		/// </summary>
		public int ValidUserCount { get; private set; }
		#endregion
		/// <summary>
		/// Projected analyst total, built the same way from rows whose role is anything other than
		/// "user".
		/// </summary>
		public int ValidAnalystsCount { get; private set; }

		/// <summary>
		/// Loading happens after the first render so the dialog can show its loading indicator
		/// while the CSV and database are read; later renders skip this work entirely.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				try
				{
					// Captured once; its TenantId is later used for licence checks, the MFA
					// default and tenant membership rows.
					CurrentTenant = ApplicationState.GetCurrentTenant();

					if (string.IsNullOrWhiteSpace(FilePath))
					{
						MessageService.ShowError("Invalid file. Path is null", null);
						return;
					}

					// The detected encoding is passed to the loader so the file's characters are
					// decoded consistently with what DetectEncodingEtc found.
					var encodingInfo = CsvHelper.DetectEncodingEtc(FilePath);

					var dataTable = new CsvHelper().LoadCsvToStringDataTable(FilePath, 0, encodingInfo);

					if (dataTable != null)
					{

						// The roles repository is cast to the concrete Repository<TblRole> to
						// reach GetAll; the cast throws if the repository is another type, which
						// the catch reports.
						DBRoles = ((Repository<TblRole>)DbService.Database.Roles).GetAll();

						if (DBRoles == null)
						{
							throw new ArgumentNullException("DB Roles are null. Please populate roles before adding user.");
						}

						// The first table row is skipped and the remaining rows are read by the
						// column names Firstname, Lastname, Role and Email; each row gets a new
						// Guid that later serves as its render key.
						var importedUsers = dataTable.AsEnumerable().Skip(1).Select(row => new ImportedUserObject
						{
							Id = Guid.NewGuid(),
							FirstName = row.Field<string>(FirstNameColumnName),
							LastName = row.Field<string>(LastNameColumnName),
							RoleName = row.Field<string>(RoleColumnName),
							Email = row.Field<string>(EmailColumnName)
						}).ToList();
						// Every existing user is fetched so GenerateUserDefaults can flag rows
						// whose email is already registered.
						var valdetorUsers = await DbService.Database.Users.GetAllAsync();

						await GenerateUserDefaults(importedUsers, valdetorUsers.ToList());

						// The tallies must run after GenerateUserDefaults, because they read the
						// flags it sets on ValidUsers.
						SetUserCount();
						
						SetAnalystCount();
					}
				}
				catch (Exception e)
				{
					MessageService.ShowError("Unable to load imported users.", e);
				}
				// Set outside the try, so a failed load still replaces the loading indicator with
				// the (possibly empty) table.
				Loaded = true;
				StateHasChanged();
			}
		}

		/// <summary>
		/// Counts importable rows whose role is "user" in any letter case. Example: baseline 5, the
		/// file has "User", "user" and a duplicate "USER" row, so 2 + 5 = 7.
		/// </summary>
		private void SetUserCount()
		{
			var userCount = ValidUsers.Where(x => !string.IsNullOrWhiteSpace(x.RoleName) && x.RoleName.Equals("user", StringComparison.OrdinalIgnoreCase)).ToList();
			// Flagged rows are removed from the temporary copy only, so ValidUsers keeps them for
			// display.
			userCount.RemoveAll(x => x.InvalidUser || x.Duplicate);
			ValidUserCount = userCount.Count + CurrentTenantUserCount;
			StateHasChanged();
		}
		/// <summary>
		/// Every non-blank role other than "user" counts as an analyst; rows with a blank role fall
		/// into neither tally.
		/// </summary>
		private void SetAnalystCount()
		{
			var analysisUserCount = ValidUsers.Where(x => !string.IsNullOrWhiteSpace(x.RoleName) && !x.RoleName.Equals("user", StringComparison.OrdinalIgnoreCase)).ToList();
			analysisUserCount.RemoveAll(x => x.InvalidUser || x.Duplicate);
			ValidAnalystsCount = analysisUserCount.Count + CurrentTenantAnalystUserCount;
			StateHasChanged();
		}

		/// <summary>
		/// Validates each parsed row and fills in its derived fields, then publishes all rows,
		/// valid or not, as ValidUsers sorted by first name.
		/// </summary>
		private async Task GenerateUserDefaults(List<ImportedUserObject> importedUsers, List<TblUser> valdetorUsers)
		{
			var validUsers = new List<ImportedUserObject>();

			var validator = new ImportedUserValidator();

			foreach (var user in importedUsers)
			{
				// Each row is validated on its own; only valid rows get a display name, a password
				// and duplicate checks.
				var impRes = await validator.ValidateAsync(user);

				if (impRes.IsValid)
				{
					// Display name is first and last name joined by one space, e.g. "Sam" and
					// "Lee" give "Sam Lee".
					user.DisplayName = user.FirstName + " " + user.LastName;

					// Default Password
					user.DefaultPassword = GenerateDefaultPassword();

					//if same email as user in list
					if (validUsers.Exists(x => string.Equals(x.Email, user.Email, StringComparison.OrdinalIgnoreCase)))
					{
						// Compared with rows already collected, so the first occurrence of an
						// email stays importable and only later copies are flagged; the comparison
						// ignores letter case.
						user.Duplicate = true;
					}

					//if same email as user in valdetor
					if (valdetorUsers.Exists(x => string.Equals(x.Emails, user.Email, StringComparison.OrdinalIgnoreCase)))
					{
						// Existing accounts are matched on their Emails field, also ignoring case;
						// a row can be flagged by both checks with the same result.
						user.Duplicate = true;
					}

					// Duplicates are kept so the preview can show them highlighted; ImportUsers
					// removes them later.
					validUsers.Add(user);

					continue;
				}
				else
				{
					//update errors on record
					user.Errors = impRes.Errors.Select(x => x.ErrorMessage).ToList();
					// The row stays in the list with its validation messages, which the error icon
					// in its table row displays.
					user.InvalidUser = true;
					validUsers.Add(user);
				}
			}

			var validUsersOrdered = new List<ImportedUserObject>();
			// OrderBy is a stable sort, so rows with the same first name keep their file order.
			validUsersOrdered.AddRange(validUsers.OrderBy(x => x.FirstName));
			ValidUsers = validUsersOrdered;
		}

		/// <summary>
		/// Builds a 22-character password: "!", 6 characters from the upper set, "-", 8 from the
		/// lower set and 6 digits, each drawn with the cryptographic random generator.
		/// </summary>
		private static string GenerateDefaultPassword()
		{
			const string upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
			const string lower = "abcdefghijkmnopqrstuvwxyz";
			const string digits = "23456789";
			return "!" + RandomNumberGenerator.GetString(upper, 6) + "-"
				+ RandomNumberGenerator.GetString(lower, 8)
				+ RandomNumberGenerator.GetString(digits, 6);
		}

		/// <summary>
		/// Entry point of the Import button: the projected totals must not exceed either limit.
		/// Example: with a limit of 10, a total of 10 passes and 11 stops with an error before
		/// anything is created.
		/// </summary>
		private async Task Submit()
		{
			if (ValidUserCount > CurrentTenantMaxUserCount)
			{
				MessageService.ShowError("User count exceeds max tenant user limit.");
				return;
			}

			if (ValidAnalystsCount > CurrentTenantMaxAnalystCount)
			{
				MessageService.ShowError("Analyst count exceeds max tenant analyst limit.");
				return;
			}

			await ImportUsers();
		}

		/// <summary>
		/// Runs one import pass: licence check, account creation for each remaining row, optional
		/// welcome emails, then the results view. Any unexpected exception resets the progress
		/// state and shows a generic error.
		/// </summary>
		private async Task ImportUsers()
		{
			try
			{
				// A second click while a run is in progress returns at once.
				if (ImportingUsers)
				{
					return;
				}

				ImportingUsers = true;
				CurrentLoadingStatus = "Validating Licenses";
				// The short delay yields control so the progress view can render before the
				// long-running work starts; the same pattern repeats after each status change.
				await Task.Delay(1);

				await InvokeAsync(StateHasChanged);

				FailedImportedUsers = new List<(ImportedUserObject, List<Exception>)>();
				UnsuccessfulEmailedUsers = new List<(ImportedUserObject, List<Exception>)>();
				SuccessfullyImportedUsers = new List<ImportedUserObject>();

				if (ValidUsers?.Any() == true)
				{
					// Starts at 1, so the status names the position of the user about to be
					// processed, e.g. "Importing 1 of 4" before the first creation.
					var currentCount = 0;
					currentCount++;

					//Removing duplicates or invalid records.
					ValidUsers.RemoveAll(x => x.Duplicate || x.InvalidUser);
					var validLicenseLimitReached = false;
					foreach (var user in ValidUsers)
					{
						// Asks the application state per row whether that role's licence limit for
						// the tenant is already reached; the first row that reports true ends the
						// check.
						validLicenseLimitReached = ApplicationState.IsTenantLicenseLimitReached(CurrentTenant.TenantId, user.RoleName);
						if (validLicenseLimitReached)
						{
							ImportingUsers = false;
							await Task.Delay(1);
							await InvokeAsync(StateHasChanged);
							break;
						}
					}

					// Leaves without a results view or message; ImportingUsers was already cleared
					// so the preview returns.
					if (validLicenseLimitReached)
					{
						return;
					}

					CurrentLoadingStatus = $"Importing {(currentCount)} of {ValidUsers.Count()}";

					// Users are created one at a time and awaited in order, with a re-render after
					// each so the counter advances.
					foreach (var user in ValidUsers)
					{
						var (wasSuccessfull, exceptionList) = await CreateUser(user);

						if (wasSuccessfull)
						{
							SuccessfullyImportedUsers.Add(user);
						}
						else
						{
							FailedImportedUsers.Add((user, exceptionList));
						}

						currentCount++;
						CurrentLoadingStatus = $"Importing {(currentCount)} of {ValidUsers.Count()}";

						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);
					}


					// Emails go out only after all creations finish and only to users created in
					// this run.
					if (SendWelcomeEmail)
					{
						foreach (var user in SuccessfullyImportedUsers)
						{
							try
							{
								await SendInvite(user);
							}
							catch (Exception e)
							{
								// A failed email is recorded and the loop continues with the next
								// user.
								UnsuccessfulEmailedUsers.Add((user, new List<Exception>() { e }));
							}
						}
					}

					// Switching to the results view also hides the import footer; the spinner's
					// status text is cleared.
					ShowResultUI = true;
					ImportingUsers = false;
					CurrentLoadingStatus = null;
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
				else
				{
					// With no rows at all, the parent is told the run finished instead of showing
					// an empty results view.
					await OnSuccess.InvokeAsync();
				}

			}
			catch (Exception ex)
			{

				// The flags are reset before the message so the dialog leaves the progress view
				// even after a failure.
				ImportingUsers = false;
				CurrentLoadingStatus = null;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				MessageService.ShowError("An error has occurred. Please try again or contact system administrator.", ex);
			}

		}

		/// <summary>
		/// Delegates closing to the parent through OnCancel; this component does not hide itself.
		/// </summary>
		private async Task HandleCloseDialog()
		{
			await OnCancel.InvokeAsync();
		}

		/// <summary>
		/// Opens dialog 1 for the clicked row's validation messages.
		/// </summary>
		private void ViewError(ImportedUserObject importedUserObject)
		{
			ErrorUser = importedUserObject;
			ViewErrorDialog = true;
			StateHasChanged();
		}

		/// <summary>
		/// Removing a row from the preview changes the projected totals, so both tallies are
		/// recomputed.
		/// </summary>
		private void RemoveUser(ImportedUserObject importedUserObject)
		{
			ValidUsers?.Remove(importedUserObject);
			SetUserCount();
			SetAnalystCount();
		}

		private void CloseError()
		{
			ErrorUser = null;
			ViewErrorDialog = false;
			StateHasChanged();
		}

		/// <summary>
		/// Sorted by first name just before the dialog opens.
		/// </summary>
		private void ShowSuccessfullyImportedUserDialog()
		{
			SuccessfullyImportedUsers = SuccessfullyImportedUsers.OrderBy(x => x.FirstName).ToList();
			SuccessfullyImportedUserDialogVisible = true;
			StateHasChanged();
		}

		/// <summary>
		/// Same ordering rule as the success dialog, applied to the failed pairs.
		/// </summary>
		private void ShowUnSuccessfullyImportedUserDialog()
		{
			FailedImportedUsers = FailedImportedUsers.OrderBy(x => x.Item1.FirstName).ToList();
			UnSuccessfullyImportedUserDialogVisible = true;
			StateHasChanged();
		}


		/// <summary>
		/// Same ordering, for users whose welcome email failed.
		/// </summary>
		private void ShowFailedEmailDialog()
		{
			UnsuccessfulEmailedUsers = UnsuccessfulEmailedUsers.OrderBy(x => x.Item1.FirstName).ToList();
			ShowFailedEmailDialogVisible = true;
			StateHasChanged();
		}

		/// <summary>
		/// Receives the exception list of one failed row and opens dialog 5.
		/// </summary>
		private void ShowUserExceptions(List<Exception> exceptions)
		{
			CurrentExceptions = exceptions;
			UserExceptionsVisible = true;
			StateHasChanged();
		}

		private void CloseUserExceptions()
		{
			CurrentExceptions = null;
			UserExceptionsVisible = false;
			StateHasChanged();
		}

		/// <summary>
		/// Row colour for the preview table; InvalidUser is checked first, though
		/// GenerateUserDefaults only ever sets Duplicate on rows that passed validation.
		/// </summary>
		private string GetBgStyle(ImportedUserObject user)
		{
			if (user.InvalidUser) return "tw-bg-red-50";
			if (user.Duplicate) return "tw-bg-yellow-50";
			return "tw-bg-background";
		}

		/// <summary>
		/// Header names the CSV must use; row.Field looks them up by exact column name.
		/// </summary>
		private const string FirstNameColumnName = "Firstname";
		private const string LastNameColumnName = "Lastname";
		private const string EmailColumnName = "Email";
		private const string RoleColumnName = "Role";

		/// <summary>
		/// Method will create the user in valdetor.
		/// </summary>
		public async Task<(bool, List<Exception>)> CreateUser(ImportedUserObject targetUser)
        {
            // Collects the identity-step failures that CreateIdentityUser appends.
            var exceptionList = new List<Exception>();

            try
            {
				// Role names must match exactly, including case; when none matches, First throws
				// and that exception becomes the row's only failure reason.
				targetUser.RoleId = DBRoles.First(x => x.Name == targetUser.RoleName).RoleId;

                //If the user is anonymous authentication, we do identity first.
                if (CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.Identity)
                {
                    //First create identity user.
                    if (!await CreateIdentityUser(targetUser, exceptionList))
                    {
                        // Identity creation already recorded why it failed, so its list is
                        // returned as is.
                        return (false, exceptionList);
                    }
                }
                else
                {
                    // Under other authentication methods only the application user and tenant
                    // membership are created, with no identity account.
                    var valdetorUser = GetOrCreateValdetorUser(targetUser);
                    AddUserToTenant(valdetorUser);
                }
            }
            catch (Exception e)
            {
                // Any exception thrown here becomes the single reason reported for this row.
                return (false, new List<Exception> { e });
            }

            return (true, new List<Exception>());
        }

        /// <summary>
        /// Adds a membership row only when the user is not yet linked to the current tenant, so
        /// importing an existing member does not create a second link; the action is logged only
        /// when a row is added.
        /// </summary>
        private void AddUserToTenant(TblUser valdetorUser)
        {
            var userTenant = DbService.Database.UserTenants.GetUserTenantById(valdetorUser.UserId, CurrentTenant.TenantId);            
            if (userTenant == null)
            {
                userTenant = new TblUserTenant()
                {
                    TenantId = CurrentTenant.TenantId,
                    UserId = valdetorUser.UserId
                };

                DbService.Database.UserTenants.AddTenantToUser(userTenant);

                ActionLogService.LogSimpleAction("Add",
                                                 "User Added To Tenant ",
                                                 "Tenant");
            }
        }

        /// <summary>
        /// Ensures an Identity account exists for the email, creates or finds the matching
        /// application user, links the two, and adds the tenant membership. It returns false with
        /// reasons in exceptionList instead of throwing.
        /// </summary>
        private async Task<bool> CreateIdentityUser(ImportedUserObject targetUser, List<Exception> exceptionList)
        {
            try
            {
                // The resolved manager is stored on the component, which later lets
                // GenerateConfirmationLink reuse it.
                UserManager = ServiceProvider
                    .GetService<UserManager<ApplicationUser>>();

                if (UserManager == null)
                {
                    exceptionList.Add(new ArgumentNullException("UserManager is null"));
                    return false;
                }

                // Look if user exist already (in row below)
                var identityTargetUser = await UserManager.FindByEmailAsync(targetUser.Email);

                // Only a brand-new identity gets the generated default password; an existing
                // identity keeps its own password.
                if (identityTargetUser == null)
                {
                    var serverSettingsHelper = new ServerSettingsHelper();
                    // New identities start with lockout enabled, and two-factor follows the server
                    // setting for the current tenant.
                    var identityUser = new ApplicationUser
                    {
                        Id = Guid.NewGuid(),
                        FirstName = targetUser.FirstName,
                        LastName = targetUser.LastName,
                        LockoutEnabled = true,
                        TwoFactorEnabled = serverSettingsHelper.IsMfaEnabledByDefault(CurrentTenant?.TenantId)
                    };

                    // The email is marked confirmed before creation; the username and email are
                    // both the imported address.
                    identityUser.EmailConfirmed = true;
                    await UserManager.SetUserNameAsync(identityUser, targetUser.Email);
                    await UserManager.SetEmailAsync(identityUser, targetUser.Email);

                    // Identity applies its own password rules here; if they reject the generated
                    // password, the reasons come back in the result's errors.
                    var identityUserCreateResult = await UserManager.CreateAsync(identityUser, targetUser.DefaultPassword);

                    //If user creation has failed we will send this to the errorlist. And exit.
                    if (!identityUserCreateResult.Succeeded)
                    {
                        // Each Identity error description becomes one exception, so the
                        // failed-users dialog can list them separately.
                        var resultErrorList = identityUserCreateResult.Errors.Select(x => x.Description);
                        foreach (var error in resultErrorList)
                        {
                            exceptionList.Add(new Exception(error));
                        }
                        return false;
                    }

                    // From here the new account is treated the same way as an identity that was
                    // found.
                    identityTargetUser = identityUser;
                }

                //Create The Valdetor User
                var valdetorUser = GetOrCreateValdetorUser(targetUser);

                // Kept as a failure reason rather than an exception so the row still reports
                // cleanly.
                if (valdetorUser == null)
                {
                    exceptionList.Add(new ArgumentNullException("Unable to locate created valdetor user."));
                    return false;
                }

                // The identity is linked to the application user only when it has no link yet; an
                // existing link is left unchanged.
                if (identityTargetUser != null && identityTargetUser.ValdetorUserId == Guid.Empty)
                {
                    identityTargetUser.ValdetorUserId = valdetorUser.UserId;
                    await this.UserManager.UpdateAsync(identityTargetUser);
                }

                // Membership is added last, after both accounts exist and are linked.
                AddUserToTenant(valdetorUser);

                return true;
            }
            catch (Exception e)
            {
                exceptionList.Add(e);
                return false;
            }
        }
        /// <summary>
        /// Gets the user by email or creates a new one.
        /// </summary>
        /// <param name="azureUserId">Can be null, only sent if we add an azure user.</param>
        private TblUser GetOrCreateValdetorUser(ImportedUserObject user, string azureUserId = null)
        {
            // Email is the lookup key, so a blank one stops creation with an exception.
            if (string.IsNullOrWhiteSpace(user.Email))
            {
                throw new ArgumentNullException("A valid email is required to create new user.");
            }

            //Find user if they exist by email, that will be the valdetor user.
            var valdetorUser = DbService.Database.Users.FindUserByEmail(user.Email);

            // An existing application user is reused and no "User Added" action is logged.
            if (valdetorUser != null) return valdetorUser;


            TblUser newValdetorUser;

            // Without azureUserId, the overload taking the role name is used; with one, the ID
            // must parse as a Guid and the RoleId overload is used.
            if (string.IsNullOrEmpty(azureUserId))
            {
                newValdetorUser = DbService.Database.Users.AddUser(user.DisplayName, user.Email, user.RoleName,
	                user.Disabled);
            }

            else
            {
                // if we have an azure id we should try to create an azure user
                if (Guid.TryParse(azureUserId, out Guid azureId))
                {
                    newValdetorUser = DbService.Database.Users.AddUser(azureId, user.RoleId, user.DisplayName, user.Email, user.Disabled);
                }
                else
                {
                    throw new ArgumentNullException("A valid azure key is required to create create new azure user.");
                }
            }
            // A null result from either AddUser overload is turned into an exception that names
            // the email.
            if (newValdetorUser == null)
            {
                throw new ArgumentNullException("Error creating new user. " + user.Email);
            }

            // Logged only for newly created users.
            ActionLogService.LogSimpleAction("Add",
                                             "User Added",
                                             "User");

            return newValdetorUser;
        }

        /// <summary>
        /// Builds and sends one welcome email; any failure is rethrown, and ImportUsers records it
        /// in UnsuccessfulEmailedUsers.
        /// </summary>
        private async Task SendInvite(ImportedUserObject targetUser)
        {
            try
            {
                var link = string.Empty;
                // A link is produced only under Identity authentication; otherwise it stays empty
                // and the check below throws, so every invite fails under other methods.
                if (CyraNexStaticInfo.AuthenticationMethod == AuthenticationType.Identity)
                {

                    link = await GetIdentityWelcomeEmailLink(targetUser);
                }
				
				if(String.IsNullOrWhiteSpace(link))
					throw new Exception("Unable to generate welcome email confirmation link.");
                
                // The template model carries the confirm/reset link, tenant display name,
                // application base URI and the user's role.
                var emailModel = new WelcomeUserEmailModel()
                {
                    ResetLink = link,
                    TenantName = ApplicationState.GetCurrentTenantDisplayName(),
                    HomeUrl = this.Navigator.BaseUri,
                    RoleName = targetUser.RoleName
                };
                
                
                // The generator receives the base URI, product flags, version and theme colours
                // before rendering the welcome template.
                var emailTemplateGenerator = new EmailTemplateGenerator(this.Navigator.BaseUri, CyraNexStaticInfo.IsValdetorSass, CyraNexStaticInfo.ProductVersion, null, ApplicationTheme.GetApplicationColors());
                var emailGeneratorResult = emailTemplateGenerator.GenerateWelcomeUserEmail(emailModel);

                if (emailGeneratorResult != null)
                {
	                // The first reported template error is thrown, so only that one message
	                // reaches the failed-email list.
	                if (emailGeneratorResult.Errors?.Any() == true)
	                {
		                foreach (var error in emailGeneratorResult.Errors)
		                {
			                throw new Exception(error);
		                }
	                }
                }

				var tenant = ApplicationState.GetCurrentTenant();
				var tenantId = tenant.TenantId;
				// One recipient per email; a null address becomes an empty string.
				var recipients = new List<string> { targetUser.Email ?? "" };
				
				var results = await ValdetorEmailHelper.SendEmail("A welcome notification from " + CyraNexStaticInfo.ServerSettings.ProductDisplayName, emailGeneratorResult.Html, recipients, tenantId: tenantId);
				
				// Only an explicit success logs the action; any other result is thrown with the
				// result's error message.
				if (results?.Success == true)
				{
					ActionLogService.LogSimpleAction("Add",
						"User Welcome Email Sent",
						"User");
				}
				else
				{
					throw new Exception(results.ErrorMessage);
				}

			}
			catch (Exception e)
			{
				throw;
			}

		}

		/// <summary>
		/// Passes straight through to GenerateConfirmationLink.
		/// </summary>
		private async Task<string> GetIdentityWelcomeEmailLink(ImportedUserObject targetUser)
        {
            try
            {
                return await GenerateConfirmationLink(targetUser);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Builds the welcome link from two Identity tokens for the user found by email.
        /// UserManager must already have been resolved by CreateIdentityUser, and the identity must
        /// exist, or this throws.
        /// </summary>
        private async Task<string> GenerateConfirmationLink(ImportedUserObject targetUser)
        {
            try
            {
                if (UserManager == null)
                {
                    throw new ArgumentNullException($"UserManager", "UserManager is null.");
                }

                var identityUser = await UserManager.FindByEmailAsync(targetUser.Email);

                if (identityUser == null)
                {
                    throw new ArgumentNullException($"identityUser", "Identity user is null. " + targetUser.Email);
                }

                // The confirmation token confirms the email and the reset token lets the user set
                // a password; both come from the same identity.
                var confirmationCode = await UserManager.GenerateEmailConfirmationTokenAsync(identityUser);

                // Tokens are Base64Url-encoded from their UTF-8 bytes so they can go into the
                // query string unchanged.
                confirmationCode = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(confirmationCode));

                var passwordResetToken = await UserManager.GeneratePasswordResetTokenAsync(identityUser);
                var resetCode = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(passwordResetToken));

                // NavigationManager.BaseUri ends with "/", so the result looks like base +
                // "Account/ConfirmEmail?userId={id}&resetCode={code}&confirmationCode={code}&allowAnonymous=true".
                return new StringBuilder().Append(Navigator.BaseUri)
                    .Append("Account/ConfirmEmail?")
                    .Append($"userId={identityUser.Id}")
                    .Append($"&resetCode={resetCode}")
                    .Append($"&confirmationCode={confirmationCode}")
                    .Append("&allowAnonymous=true")
                    .ToString();

            }
            catch (Exception)
            {
                throw;
            }
        }

		#region Rendering

		/// <summary>
		/// Header order must match the value order in AddUserCells: display name, first, last,
		/// role, email.
		/// </summary>
		private static readonly string[] UserColumnResourceKeys =
		{
			"Admin.Users.DisplayName",
			"Admin.Users.FirstName",
			"Admin.Users.LastName",
			"Admin.Users.Role",
			"Admin.Users.Email"
		};

		private static readonly string[] ExceptionColumnResourceKeys = { "Common.Error" };

		/// <summary>
		/// The import grid has a sixth, narrower column for the row's error and remove icons.
		/// </summary>
		private const string ImportGridColumns = "grid-template-columns:1fr 1fr 1fr 1fr 1fr 0.5fr;";
		private const string ResultGridColumns = "grid-template-columns:1fr 1fr 1fr 1fr 1fr;";
		private const string ExceptionGridColumns = "grid-template-columns:1fr;";
		private const string HeaderRowClass = "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-bg-background tw-sticky tw-top-0";
		private const string ResultRowClass = "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background tw-text-secondary";
		private const string DialogTitleClass = "tw-text-secondary tw-font-bold tw-text-2xl";
		private const string DialogFooterClass = "tw-w-full tw-flex tw-space-x-2 tw-justify-end";
		private const string IconButtonClass = "tw-w-4 tw-h-4 tw-cursor-pointer hover:tw-text-primary";
		private const string RowActionsClass = "tw-flex tw-px-4 tw-space-x-6 tw-items-center tw-justify-center";
		private const string ResultItemClass = "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-cursor-pointer hover:tw-text-primary tw-text-sm tw-font-semibold";
		private const string EmptyWrapperClass = "tw-w-full tw-h-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-divide-y tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner";
		private const string EmptyContentClass = "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center";
		private const string CounterTextClass = "tw-text-xs tw-font-semibold tw-text-secondary";

		/// <summary>
		/// Shared empty-state block for the result and exception dialogs; the import table uses a
		/// localized version instead.
		/// </summary>
		private const string NoDataMarkup = "<div class=\"" + EmptyWrapperClass + "\"><div class=\"" + EmptyContentClass + "\">No Data</div></div>";

		/// <summary>
		/// The icon constants below are passed through AddMarkupContent as raw markup.
		/// </summary>
		private const string ErrorIconPath = "<path d=\"M12 0c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-1.351 6.493c-.08-.801.55-1.493 1.351-1.493s1.431.692 1.351 1.493l-.801 8.01c-.029.282-.266.497-.55.497s-.521-.215-.55-.498l-.801-8.009zm1.351 12.757c-.69 0-1.25-.56-1.25-1.25s.56-1.25 1.25-1.25 1.25.56 1.25 1.25-.56 1.25-1.25 1.25z\"></path>";

		private const string RemoveIconMarkup = "<title>Remove User</title><path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path>";

		private const string ExceptionIconPath = "<path d=\"M16.143 2l5.857 5.858v8.284l-5.857 5.858h-8.286l-5.857-5.858v-8.284l5.857-5.858h8.286zm.828-2h-9.942l-7.029 7.029v9.941l7.029 7.03h9.941l7.03-7.029v-9.942l-7.029-7.029zm-6.281 7.526c-.099-.807.528-1.526 1.348-1.526.771 0 1.377.676 1.28 1.451l-.757 6.053c-.035.283-.276.496-.561.496s-.526-.213-.562-.496l-.748-5.978zm1.31 10.724c-.69 0-1.25-.56-1.25-1.25s.56-1.25 1.25-1.25 1.25.56 1.25 1.25-.56 1.25-1.25 1.25z\"></path>";

		private const string SpinnerMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>";

		private const string SuccessIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-h-6 tw-w-6 tw-text-success\" viewBox=\"0 0 24 24\"><path d=\"M23.334 11.96c-.713-.726-.872-1.829-.393-2.727.342-.64.366-1.401.064-2.062-.301-.66-.893-1.142-1.601-1.302-.991-.225-1.722-1.067-1.803-2.081-.059-.723-.451-1.378-1.062-1.77-.609-.393-1.367-.478-2.05-.229-.956.347-2.026.032-2.642-.776-.44-.576-1.124-.915-1.85-.915-.725 0-1.409.339-1.849.915-.613.809-1.683 1.124-2.639.777-.682-.248-1.44-.163-2.05.229-.61.392-1.003 1.047-1.061 1.77-.082 1.014-.812 1.857-1.803 2.081-.708.16-1.3.642-1.601 1.302s-.277 1.422.065 2.061c.479.897.32 2.001-.392 2.727-.509.517-.747 1.242-.644 1.96s.536 1.347 1.17 1.7c.888.495 1.352 1.51 1.144 2.505-.147.71.044 1.448.519 1.996.476.549 1.18.844 1.902.798 1.016-.063 1.953.54 2.317 1.489.259.678.82 1.195 1.517 1.399.695.204 1.447.072 2.031-.357.819-.603 1.936-.603 2.754 0 .584.43 1.336.562 2.031.357.697-.204 1.258-.722 1.518-1.399.363-.949 1.301-1.553 2.316-1.489.724.046 1.427-.249 1.902-.798.475-.548.667-1.286.519-1.996-.207-.995.256-2.01 1.145-2.505.633-.354 1.065-.982 1.169-1.7s-.135-1.443-.643-1.96zm-12.584 5.43l-4.5-4.364 1.857-1.857 2.643 2.506 5.643-5.784 1.857 1.857-7.5 7.642z\"></path></svg>";

		private const string FailureIconMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-h-6 tw-w-6 tw-text-danger\" viewBox=\"0 0 24 24\"><path d=\"M16.971 0h-9.942l-7.029 7.029v9.941l7.029 7.03h9.941l7.03-7.029v-9.942l-7.029-7.029zm-1.402 16.945l-3.554-3.521-3.518 3.568-1.418-1.418 3.507-3.566-3.586-3.472 1.418-1.417 3.581 3.458 3.539-3.583 1.431 1.431-3.535 3.568 3.566 3.522-1.431 1.43z\"></path></svg>";

		/// <summary>
		/// Always emits all six dialogs, each in its own region numbered 0–5; only the main import
		/// dialog is always shown, and the others follow their visibility flags.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			AddDialog(builder, 0, "85%", "95%", true,
				EventCallback.Factory.Create(this, HandleCloseDialog),
				DialogHeader("Admin.Users.ImportUsers"),
				BuildImportBody,
				BuildImportFooter);

			AddDialog(builder, 1, "35%", "40%", ViewErrorDialog,
				EventCallback.Factory.Create(this, CloseError),
				DialogHeader("Admin.Users.UsersError"),
				BuildErrorBody,
				CloseFooter(CloseError));

			// Callbacks created with this component as receiver re-render it after the handler
			// runs, so resetting the flag is enough to hide the dialog.
			AddDialog(builder, 2, "70%", "85%", SuccessfullyImportedUserDialogVisible,
				EventCallback.Factory.Create(this, () => SuccessfullyImportedUserDialogVisible = false),
				DialogHeader("Admin.Users.SuccessfullyImportedUsers"),
				BuildSuccessfulImportsBody,
				CloseFooter(() => SuccessfullyImportedUserDialogVisible = false));

			// The failed-import and failed-email dialogs share AddFailedUserList and differ only
			// in which list they pass.
			AddDialog(builder, 3, "70%", "85%", UnSuccessfullyImportedUserDialogVisible,
				EventCallback.Factory.Create(this, () => UnSuccessfullyImportedUserDialogVisible = false),
				DialogHeader("Admin.Users.FailedImportUsers"),
				body => AddFailedUserList(body, FailedImportedUsers),
				CloseFooter(() => UnSuccessfullyImportedUserDialogVisible = false));

			AddDialog(builder, 4, "70%", "85%", ShowFailedEmailDialogVisible,
				EventCallback.Factory.Create(this, () => ShowFailedEmailDialogVisible = false),
				DialogHeader("Admin.Users.FailedEmails"),
				body => AddFailedUserList(body, UnsuccessfulEmailedUsers),
				CloseFooter(() => ShowFailedEmailDialogVisible = false));

			AddDialog(builder, 5, "70%", "85%", UserExceptionsVisible,
				EventCallback.Factory.Create(this, CloseUserExceptions),
				DialogHeader("Admin.Users.Errors"),
				BuildExceptionsBody,
				CloseFooter(CloseUserExceptions));
		}

		/// <summary>
		/// Wraps one SuperDialog in a region so the sequence numbers inside restart at 0 for every
		/// dialog. The built-in close button is always hidden, so each dialog relies on its footer
		/// or OnCloseDialog.
		/// </summary>
		private void AddDialog(RenderTreeBuilder builder, int sequence, string width, string height, bool shown,
			EventCallback onClose, RenderFragment header, RenderFragment body, RenderFragment footer)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<SuperDialog>(0);
			builder.AddComponentParameter(1, "Width", width);
			builder.AddComponentParameter(2, "Height", height);
			builder.AddComponentParameter(3, "IsDialogShown", shown);
			builder.AddComponentParameter(4, "HideCloseButton", true);
			builder.AddComponentParameter(5, "OnCloseDialog", onClose);
			builder.AddAttribute(6, "Header", header);
			builder.AddAttribute(7, "Body", body);
			builder.AddAttribute(8, "Footer", footer);
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// Returns a fragment rendering the localized title for the given resource key.
		/// </summary>
		private RenderFragment DialogHeader(string resourceKey) => builder =>
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", DialogTitleClass);
			builder.AddContent(2, L[resourceKey]);
			builder.CloseElement();
		};

		/// <summary>
		/// Footer with a single outlined Close button that runs the supplied action.
		/// </summary>
		private RenderFragment CloseFooter(Action onClose) => builder =>
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", DialogFooterClass);
			builder.OpenComponent<SuperButton>(2);
			builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClose));
			builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
			builder.AddComponentParameter(5, "ButtonClassColor", "danger");
			builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, L["Action.Close"])));
			builder.CloseComponent();
			builder.CloseElement();
		};

		/// <summary>
		/// Chooses the body in priority order: results view, then progress view, then loading
		/// indicator, then the preview table with its header of tallies.
		/// </summary>
		private void BuildImportBody(RenderTreeBuilder builder)
		{
			if (ShowResultUI)
			{
				BuildImportResults(builder);
				return;
			}

			if (ImportingUsers)
			{
				BuildImportProgress(builder);
				return;
			}

			if (!Loaded)
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-h-full tw-items-center tw-justify-center");
				builder.OpenComponent<SuperLoadingComponent>(2);
				builder.AddComponentParameter(3, "Text", L["Status.Loading"].Value);
				builder.CloseComponent();
				builder.CloseElement();
				return;
			}

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");

			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-p-3 tw-border tw-rounded ");

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "tw-flex tw-items-center tw-space-x-12");
			// Analyst and user counters compare the projected totals against the limits passed in
			// by the parent.
			AddLicenseCounter(builder, 10, ValidAnalystsCount, CurrentTenantMaxAnalystCount, "Admin.Users.AnalystAccounts");
			AddLicenseCounter(builder, 11, ValidUserCount, CurrentTenantMaxUserCount, "Admin.Users.UserAccounts");
			builder.AddMarkupContent(12, "<div>&nbsp;</div>");
			// Tallies come from ValidUsers at render time, so removing a row updates them on the
			// next render.
			AddUserTally(builder, 13, "<div class=\"tw-w-4 tw-h-4 tw-rounded tw-bg-red-50 tw-border tw-border-red-200\"></div>",
				ValidUsers.Count(x => x.InvalidUser), "Admin.Users.InvalidUsers");
			AddUserTally(builder, 14, "<div class=\"tw-w-4 tw-h-4 tw-rounded tw-bg-yellow-50 tw-border tw-border-yellow-200\"></div>",
				ValidUsers.Count(x => x.Duplicate), "Admin.Users.DuplicateUsers");
			builder.AddMarkupContent(15, "<div>&nbsp;</div>");
			// Rows that are neither invalid nor duplicate; these are the rows ImportUsers will try
			// to create.
			AddUserTally(builder, 16, null, ValidUsers.Count(x => !x.Duplicate && !x.InvalidUser), "Admin.Users.TotalImports");
			builder.CloseElement();

			builder.OpenElement(17, "div");
			builder.AddAttribute(18, "class", "tw-flex tw-items-center tw-justify-end tw-space-x-2");
			// Each toggle branch uses its own sequence numbers, so flipping the flag replaces the
			// toggle component instead of updating it; its callback sets the opposite value.
			if (SendWelcomeEmail)
			{
				builder.OpenComponent<SuperToggle>(19);
				builder.AddComponentParameter(20, "OnToggled", EventCallback.Factory.Create<bool>(this, () => SendWelcomeEmail = false));
				builder.AddComponentParameter(21, "ToggleState", true);
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<SuperToggle>(22);
				builder.AddComponentParameter(23, "OnToggled", EventCallback.Factory.Create<bool>(this, () => SendWelcomeEmail = true));
				builder.AddComponentParameter(24, "ToggleState", false);
				builder.CloseComponent();
			}
			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "tw-text-sm tw-font-semibold tw-text-secondary");
			builder.AddContent(27, L["Admin.Users.SendWelcomeEmail"]);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();

			// An empty list shows the localized no-data block instead of an empty table.
			if (ValidUsers != null)
			{
				if (ValidUsers.Any())
				{
					AddTable(builder, 28, ImportGridColumns, UserColumnResourceKeys, true, AddImportedUserRows);
				}
				else
				{
					builder.OpenElement(29, "div");
					builder.AddAttribute(30, "class", EmptyWrapperClass);
					builder.OpenElement(31, "div");
					builder.AddAttribute(32, "class", EmptyContentClass);
					builder.AddContent(33, L["Common.NoData"]);
					builder.CloseElement();
					builder.CloseElement();
				}
			}

			builder.CloseElement();
		}

		/// <summary>
		/// Renders "count/max" above a label, with the count in the danger colour when it exceeds
		/// max; e.g. 11/10 is highlighted and 10/10 is not.
		/// </summary>
		private void AddLicenseCounter(RenderTreeBuilder builder, int sequence, int count, int max, string labelResourceKey)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", " tw-flex tw-items-center tw-space-x-2");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", CounterTextClass);
			builder.OpenElement(4, "span");
			builder.AddAttribute(5, "class", count > max ? "tw-text-danger" : "");
			builder.AddContent(6, count);
			builder.CloseElement();
			builder.AddContent(7, "/");
			builder.AddContent(8, max);
			builder.CloseElement();
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", CounterTextClass);
			builder.AddContent(11, L[labelResourceKey]);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Renders an optional colour swatch followed by "count label"; a null swatch renders
		/// nothing before the text.
		/// </summary>
		private void AddUserTally(RenderTreeBuilder builder, int sequence, string swatchMarkup, int count, string labelResourceKey)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", " tw-flex tw-items-center tw-space-x-2");
			if (swatchMarkup != null)
			{
				builder.AddMarkupContent(2, swatchMarkup);
			}
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", CounterTextClass);
			builder.AddContent(5, count);
			builder.AddContent(6, " ");
			builder.AddContent(7, L[labelResourceKey]);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Shared table shell: a header row built from resource keys, an optional blank header cell
		/// for the icon column, and rows supplied by addRows.
		/// </summary>
		private void AddTable(RenderTreeBuilder builder, int sequence, string gridColumns, string[] headerResourceKeys,
			bool withActionColumn, Action<RenderTreeBuilder> addRows)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "tw-w-full tw-h-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");
			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "tw-grow tw-w-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");

			builder.OpenElement(6, "div");
			builder.AddAttribute(7, "class", HeaderRowClass);
			builder.AddAttribute(8, "style", gridColumns);
			// Reusing sequence numbers inside the loop is valid because each header cell is a
			// sibling produced by the same code.
			foreach (var resourceKey in headerResourceKeys)
			{
				builder.OpenElement(9, "div");
				builder.AddContent(10, L[resourceKey]);
				builder.CloseElement();
			}
			if (withActionColumn)
			{
				builder.AddMarkupContent(11, "<div class=\"tw-bg-background\">&nbsp;</div>");
			}
			builder.CloseElement();

			// The rows sit in their own region so callers can number their elements from 0 without
			// clashing with the shell.
			builder.OpenRegion(12);
			addRows(builder);
			builder.CloseRegion();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Emits the five user value cells in header order; truncate is used only in the preview,
		/// where it keeps long values on one line.
		/// </summary>
		private static void AddUserCells(RenderTreeBuilder builder, int sequence, ImportedUserObject user, bool truncate)
		{
			builder.OpenRegion(sequence);
			foreach (var value in new[] { user.DisplayName, user.FirstName, user.LastName, user.RoleName, user.Email })
			{
				builder.OpenElement(0, "div");
				if (truncate)
				{
					builder.AddAttribute(1, "class", "tw-truncate");
				}
				builder.AddContent(2, value);
				builder.CloseElement();
			}
			builder.CloseRegion();
		}

		/// <summary>
		/// One grid row per parsed row, coloured by GetBgStyle, with an error icon when validation
		/// messages exist and a remove icon on every row.
		/// </summary>
		private void AddImportedUserRows(RenderTreeBuilder builder)
		{
			foreach (var user in ValidUsers)
			{
				if (user == null)
				{
					continue;
				}

				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-text-secondary " + GetBgStyle(user));
				builder.AddAttribute(2, "style", ImportGridColumns);
				// Keying by the row's Guid keeps the diff aligned with the right rows after
				// RemoveUser deletes one from the middle.
				builder.SetKey(user.Id);
				AddUserCells(builder, 3, user, true);

				builder.OpenElement(4, "div");
				builder.AddAttribute(5, "class", RowActionsClass);
				// Only rows with validation messages get a clickable error icon.
				if (user.Errors.Any())
				{
					builder.OpenElement(6, "svg");
					builder.AddAttribute(7, "xmlns", "http://www.w3.org/2000/svg");
					builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewError(user)));
					builder.AddAttribute(9, "class", IconButtonClass);
					builder.AddAttribute(10, "fill", "currentColor");
					builder.AddAttribute(11, "viewBox", "0 0 24 24");
					builder.AddMarkupContent(12, ErrorIconPath);
					builder.CloseElement();
				}
				else
				{
					// Invisible placeholder the size of the icon keeps the remove icon in the same
					// position on every row.
					builder.AddMarkupContent(13, "<div class=\"tw-w-4 tw-h-4 tw-invisible\"></div>");
				}

				builder.OpenElement(14, "svg");
				builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveUser(user)));
				builder.AddAttribute(16, "class", IconButtonClass);
				builder.AddAttribute(17, "fill", "currentColor");
				builder.AddAttribute(18, "clip-rule", "evenodd");
				builder.AddAttribute(19, "fill-rule", "evenodd");
				builder.AddAttribute(20, "stroke-linejoin", "round");
				builder.AddAttribute(21, "stroke-miterlimit", "2");
				builder.AddAttribute(22, "viewBox", "0 0 24 24");
				builder.AddAttribute(23, "xmlns", "http://www.w3.org/2000/svg");
				builder.AddMarkupContent(24, RemoveIconMarkup);
				builder.CloseElement();

				builder.CloseElement();
				builder.CloseElement();
			}
		}

		/// <summary>
		/// Spinner view shown while ImportingUsers is true, with CurrentLoadingStatus beneath the
		/// heading.
		/// </summary>
		private void BuildImportProgress(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Poppins");
			builder.AddMarkupContent(2, SpinnerMarkup);
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");
			builder.OpenElement(5, "span");
			builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary");
			builder.AddContent(7, L["Admin.Users.ImportingUsers"]);
			builder.CloseElement();
			builder.OpenElement(8, "span");
			builder.AddAttribute(9, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-secondary tw-text-center");
			builder.AddContent(10, CurrentLoadingStatus);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Results summary: one clickable item per non-empty outcome list, then the Finish button.
		/// </summary>
		private void BuildImportResults(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-12 tw-font-Poppins");

			if (SuccessfullyImportedUsers.Any())
			{
				AddResultItem(builder, 2, ShowSuccessfullyImportedUserDialog, SuccessIconMarkup,
					"Successfully imported ", SuccessfullyImportedUsers.Count);
			}

			if (FailedImportedUsers.Any())
			{
				AddResultItem(builder, 3, ShowUnSuccessfullyImportedUserDialog, FailureIconMarkup,
					"Failed to import ", FailedImportedUsers.Count);
			}

			if (UnsuccessfulEmailedUsers.Any())
			{
				AddResultItem(builder, 4, ShowFailedEmailDialog, FailureIconMarkup,
					"Failed to send email to ", UnsuccessfulEmailedUsers.Count);
			}

			builder.OpenComponent<SuperButton>(5);
			// Finish hands control back to the parent through OnSuccess.
			builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSuccess.InvokeAsync()));
			builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, L["Admin.Users.Finish"])));
			builder.CloseComponent();

			builder.CloseElement();
		}

		/// <summary>
		/// Renders a clickable icon with text such as "Successfully imported 3  Users."; a count of
		/// 1 gives "User." instead.
		/// </summary>
		private void AddResultItem(RenderTreeBuilder builder, int sequence, Action onClick, string iconMarkup, string text, int count)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
			builder.AddAttribute(2, "class", ResultItemClass);
			builder.AddMarkupContent(3, iconMarkup);
			builder.OpenElement(4, "div");
			builder.AddContent(5, text);
			builder.AddContent(6, count);
			builder.AddContent(7, "  ");
			builder.AddContent(8, count > 1 ? "Users." : "User.");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Hidden on the results view; otherwise shows Cancel and Import.
		/// </summary>
		private void BuildImportFooter(RenderTreeBuilder builder)
		{
			if (ShowResultUI)
			{
				return;
			}

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", DialogFooterClass);

			builder.OpenComponent<SuperButton>(2);
			builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCloseDialog));
			builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
			// Cancel is disabled during a run so the dialog cannot be closed mid-import.
			builder.AddComponentParameter(5, "Disabled", ImportingUsers);
			builder.AddComponentParameter(6, "ButtonClassColor", "danger");
			builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, L["Action.Cancel"])));
			builder.CloseComponent();

			builder.OpenComponent<SuperButton>(9);
			builder.AddComponentParameter(10, "Loading", ImportingUsers);
			// Import goes through Submit so the licence limits are checked before ImportUsers
			// starts.
			builder.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
			builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, L["Admin.Users.Import"])));
			builder.CloseComponent();

			builder.CloseElement();
		}

		/// <summary>
		/// Lists ErrorUser's validation messages one per line; with no user selected the container
		/// stays empty.
		/// </summary>
		private void BuildErrorBody(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "tw-flex tw-w-full tw-h-full tw-flex-col tw-space-y-3");
			if (ErrorUser?.Errors != null)
			{
				foreach (var error in ErrorUser.Errors)
				{
					builder.OpenElement(2, "div");
					builder.AddContent(3, error);
					builder.CloseElement();
				}
			}
			builder.CloseElement();
		}

		/// <summary>
		/// Table of created users, using the same five columns without an icon column.
		/// </summary>
		private void BuildSuccessfulImportsBody(RenderTreeBuilder builder)
		{
			if (SuccessfullyImportedUsers == null)
			{
				return;
			}

			if (!SuccessfullyImportedUsers.Any())
			{
				builder.AddMarkupContent(0, NoDataMarkup);
				return;
			}

			AddTable(builder, 1, ResultGridColumns, UserColumnResourceKeys, false, rows =>
			{
				foreach (var user in SuccessfullyImportedUsers)
				{
					if (user == null)
					{
						continue;
					}

					rows.OpenElement(0, "div");
					rows.AddAttribute(1, "class", ResultRowClass);
					rows.AddAttribute(2, "style", ResultGridColumns);
					AddUserCells(rows, 3, user, false);
					rows.CloseElement();
				}
			});
		}

		/// <summary>
		/// Shared by the failed-import and failed-email dialogs; a null list renders nothing and an
		/// empty one shows the no-data block.
		/// </summary>
		private void AddFailedUserList(RenderTreeBuilder builder, List<(ImportedUserObject, List<Exception>)> failedUsers)
		{
			if (failedUsers == null)
			{
				return;
			}

			if (!failedUsers.Any())
			{
				builder.AddMarkupContent(0, NoDataMarkup);
				return;
			}

			AddTable(builder, 1, ResultGridColumns, UserColumnResourceKeys, true, rows =>
			{
				foreach (var (user, exceptions) in failedUsers)
				{
					rows.OpenElement(0, "div");
					rows.AddAttribute(1, "class", ResultRowClass);
					rows.AddAttribute(2, "style", ResultGridColumns);
					AddUserCells(rows, 3, user, false);

					rows.OpenElement(4, "div");
					rows.AddAttribute(5, "class", RowActionsClass);
					// Rows with at least one exception get an icon that opens dialog 5 with that
					// row's list.
					if (exceptions.Any())
					{
						rows.OpenElement(6, "svg");
						rows.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowUserExceptions(exceptions)));
						rows.AddAttribute(8, "xmlns", "http://www.w3.org/2000/svg");
						rows.AddAttribute(9, "class", IconButtonClass);
						rows.AddAttribute(10, "fill", "currentColor");
						rows.AddAttribute(11, "viewBox", "0 0 24 24");
						rows.AddMarkupContent(12, ExceptionIconPath);
						rows.CloseElement();
					}
					else
					{
						rows.AddMarkupContent(13, "<div class=\"tw-w-4 tw-invisible tw-h-4\"></div>");
					}
					rows.CloseElement();

					rows.CloseElement();
				}
			});
		}

		/// <summary>
		/// A null list renders nothing, because the dialog is hidden whenever CloseUserExceptions
		/// has cleared it.
		/// </summary>
		private void BuildExceptionsBody(RenderTreeBuilder builder)
		{
			if (CurrentExceptions == null)
			{
				return;
			}

			if (!CurrentExceptions.Any())
			{
				builder.AddMarkupContent(0, NoDataMarkup);
				return;
			}

			AddTable(builder, 1, ExceptionGridColumns, ExceptionColumnResourceKeys, false, rows =>
			{
				foreach (var exception in CurrentExceptions)
				{
					rows.OpenElement(0, "div");
					rows.AddAttribute(1, "class", ResultRowClass);
					rows.AddAttribute(2, "style", ExceptionGridColumns);
					rows.OpenElement(3, "div");
					// The exception object is rendered through its string form, which includes its
					// type and message.
					rows.AddContent(4, exception);
					rows.CloseElement();
					rows.CloseElement();
				}
			});
		}

		#endregion
	}
}
