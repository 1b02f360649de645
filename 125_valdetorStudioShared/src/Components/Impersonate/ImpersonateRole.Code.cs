/*
 * Builds and runs a dialog that lets the current user pick another role to impersonate. On
 * initialization, the current role name decides which roles may be chosen and which is
 * preselected. The dropdown works on role names. On confirmation, the chosen name is looked up in
 * the role list, the dialog is closed, and the application state switches to that role. Any
 * exception is reported through the message service.
 */
using valdetor.Roles;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Impersonate;

public partial class ImpersonateRole
{
	#region Parameters

	[CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

	[Parameter] public EventCallback<bool> OnClose { get; set; }

	[Parameter] public bool Shown { get; set; }

	[Inject] public required ILogger<ImpersonateRole> Logger { get; set; }

	[Inject] public required MessageService MessageService { get; set; }
	
	[Inject] public required IStringLocalizer<SharedResources> L { get; set; }

	#endregion
	
	#region DataMembers

	/// <summary>
	/// Filled from string literals in OnInitialized, so ValdetorRole must convert from a string; the
	/// dropdown binds to the names, not the roles.
	/// </summary>
	List<ValdetorRole> ValidImpersonatedRoles { get; set; } = new ();

	List<string> ValidImpersonatedRolesNames
	{
		get
		{
			// Rebuilt on every access, so it always mirrors the current role list.
			return ValidImpersonatedRoles.Select(role => role.Name).ToList();
		}
	}
	
	string? SelectedImpersonatedRole { get; set; }
	
	#endregion
	
	#region Methods
	
	protected override void OnInitialized()
	{
		try
		{
			ArgumentNullException.ThrowIfNull(ApplicationState, nameof(ApplicationState));

			var userRole = ApplicationState.GetCurrentRoleName();

			// Roles without a case here leave the list empty and the selection null.
			switch (userRole)
			{
				case "TENANTADMIN":
				case "ADMINISTRATOR":
					ValidImpersonatedRoles = ["ANALYST", "USER", "DEVELOPER", "ITADMIN" ];
					SelectedImpersonatedRole = "ANALYST";
					break;
				case "ANALYST":
					ValidImpersonatedRoles = ["USER"];
					SelectedImpersonatedRole = "USER";
					break;
				case "DEVELOPER":
					ValidImpersonatedRoles = ["ANALYST", "USER"];
					SelectedImpersonatedRole = "ANALYST";
					break;
			}
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	async Task HandleOnImpersonateRoleConfirmed()
	{
		try
		{
			// Gives null when the selection is null or matches no name, and the next line then
			// throws into the error message.
			var selectedRole = ValidImpersonatedRoles.FirstOrDefault(x => x.Name == SelectedImpersonatedRole);
			ArgumentNullException.ThrowIfNull(selectedRole, nameof(selectedRole));
			
			// Closing first means the dialog is hidden even if impersonation then fails; its own
			// errors are caught there, so impersonation still runs.
			await HandleOnImpersonateRoleClosed();

			await ApplicationState.ImpersonateRole(selectedRole);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	async Task HandleOnImpersonateRoleClosed()
	{
		try
		{
			Shown = false;
			// Passes false to match the hidden state set just above.
			await OnClose.InvokeAsync(false);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	#endregion
}
