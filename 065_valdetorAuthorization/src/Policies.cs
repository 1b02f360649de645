/*
 * Defines the role names and the named ASP.NET Core authorization policies built from them.
 * GetAllPolicies first loads the deployment flags from the secrets vault and static info. It then
 * uses reflection to find every public static method that returns AuthorizationPolicy, calls each
 * one and keys the result by the method name, so adding such a method registers a new policy.
 * IsDesktop is read while a policy is built and picks between role lists. IsValdetorSAAS and
 * IsDevelopment are read inside assertions each time a policy is evaluated. Calling a policy
 * method directly before GetAllPolicies builds it with IsDesktop still false.
 */
namespace valdetor.Authorization;

using Microsoft.AspNetCore.Authorization;
using valdetor.SecretsVault;
using Studio.Types;
using System;
using System.Collections.Generic;
using System.Security.Claims;


public static class Policies
{
    /// <summary>
    /// Role names that RequireRole checks against the principal's role claims;
    /// ValdetorUIAuthenticationProvider gives its desktop user AdministratorRole.
    /// </summary>
    public const string ITAdminRole = "ITADMIN";
    public const string AnalystRole = "ANALYST";
    public const string AdministratorRole = "ADMINISTRATOR";
    public const string NoRole = "NOROLE";
    public const string UserRole = "USER";
    public const string ChatUserRole = "CHATUSER";

    /// <summary>
    /// TENANT
    /// </summary>
    public const string TenantAdminRole = "TENANTADMIN";

    /// <summary>
    /// Developer that has access to certain features and endpoints only when preview features enabled
    /// </summary>
    public const string DeveloperRole = "DEVELOPER";

    /// <summary>
    /// Set only by SetValdetorOnly and read inside the PreReleasedFeatures and ValdetorAdmin
    /// assertions, so a check sees the value from the latest call, not the value when the policy
    /// was built.
    /// </summary>
    public static bool IsValdetorSAAS { get; private set; }

    /// <summary>
    /// Copied from CyraNexStaticInfo.IsDesktop. Unlike the other flags, it is read when a policy is
    /// built and chooses between the desktop and server role lists.
    /// </summary>
    public static bool IsDesktop { get; private set; }

    /// <summary>
    /// Read by the IsDevelopmentPolicy assertion each time that policy is evaluated.
    /// </summary>
    public static bool IsDevelopment { get; private set; }

    /// <summary>
    /// Refreshes the three flags and must run before any policy is built, so that IsDesktop picks
    /// the intended role lists.
    /// </summary>
    private static void SetValdetorOnly()
    {
        var valdetorSaas = ValdetorSecrets.Instance.GetSecretValue("valdetorSAAS");
        if (valdetorSaas == null)
        {
            IsValdetorSAAS = false;
        }
        else
        {
            // Boolean.TryParse accepts true or false in any letter case. Other text such as "1"
            // leaves IsValdetorSAAS at its previous value, which is false on the first call.
            if (Boolean.TryParse(valdetorSaas, out var saas))
            {
                IsValdetorSAAS = saas;
            }
        }

        var isDevelopment = ValdetorSecrets.Instance.GetSecretValue("IsDevelopment");
        if (isDevelopment == null)
        {
            IsDevelopment = false;
        }
        else
        {
            // Same rule as above: only parsable text changes IsDevelopment, while a missing secret
            // resets it to false.
            if (Boolean.TryParse(isDevelopment, out var development))
            {
                IsDevelopment = development;
            }
        }

        IsDesktop = CyraNexStaticInfo.IsDesktop;
    }

    /// <summary>
    /// Builds a fresh dictionary on each call and invokes every factory again, so every policy is
    /// rebuilt with the current flags.
    /// </summary>
    public static Dictionary<string, AuthorizationPolicy> GetAllPolicies()
    {
        SetValdetorOnly();

        var result = new Dictionary<string, AuthorizationPolicy>();
        var type = typeof(Policies);
        // GetMethods with no flags returns public static and instance methods, including those
        // inherited from object. The return-type filter keeps only the policy factories, and the
        // private SetValdetorOnly is never listed.
        var functions = type.GetMethods();

        foreach (var function in functions)
        {
            if (function.ReturnType == typeof(AuthorizationPolicy))
            {
                // The factories are static and take no parameters, so the target argument is
                // ignored and null arguments are enough. A factory with parameters would throw
                // here.
                var returnValue = function.Invoke(function, null) as AuthorizationPolicy;
                // The return type already matched, so the as-cast yields null only when a factory
                // itself returns null.
                ArgumentNullException.ThrowIfNull(returnValue);
                // Add throws on a duplicate key. The method name, for example "ManageUsersPolicy",
                // is the policy name that callers reference.
                result.Add(function.Name, returnValue);
            }
        }
        return result;
    }

    /// <summary>
    /// RequireRole passes when the user holds any one of the listed roles. On desktop, AnalystRole
    /// is accepted as well.
    /// </summary>
    public static AuthorizationPolicy AdministrationPolicy()
    {
        if (IsDesktop)
        {
            return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
        }

        // Server deployments leave AnalystRole out of this list.
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// There is no desktop branch, so the desktop user, who holds AdministratorRole, passes on both
    /// kinds of deployment.
    /// </summary>
    public static AuthorizationPolicy ManageUsersPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ManageAnalysisTemplatesPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy AuditLogViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy FilesPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy BmpnEditorPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Unlike BmpnEditorPolicy, this leaves out ITAdminRole.
    /// </summary>
    public static AuthorizationPolicy ThemeEditorPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ThemeSaveToTenantPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ResetUserPasswordPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Only TenantAdminRole is accepted, which is narrower than ThemeSaveToTenantPolicy, where
    /// AdministratorRole also passes.
    /// </summary>
    public static AuthorizationPolicy ThemeSaveToServerPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// On desktop any authenticated user passes, with no role check at all.
    /// </summary>
    public static AuthorizationPolicy DataDesignerPolicy()
    {
        if (IsDesktop)
        {
            return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .Build();
        }

        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Same desktop-versus-server split as AdministrationPolicy: AnalystRole passes only on
    /// desktop.
    /// </summary>
    public static AuthorizationPolicy TenantSettingsManagePolicy()
    {
        if (IsDesktop)
        {
            return new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireRole(AnalystRole, DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
                .Build();
        }

        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, ITAdminRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// This split runs the other way from AdministrationPolicy. Desktop accepts TenantAdminRole
    /// only, so the built-in desktop user with AdministratorRole fails, while server accepts four
    /// roles.
    /// </summary>
    public static AuthorizationPolicy ImpersonatePolicy()
    {
        if (IsDesktop)
        {
            return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .Build();
        }
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy DashboardManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Adds UserRole to the roles that DashboardManagePolicy accepts.
    /// </summary>
    public static AuthorizationPolicy DashboardViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, UserRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy InvestigationManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy AnalysisManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Adds UserRole to the roles that AnalysisManagePolicy accepts.
    /// </summary>
    public static AuthorizationPolicy AnalysisViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(UserRole, AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy DatasetsManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ManageActionsPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AnalystRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy RecommendationsManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ProjectManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole, AnalystRole, ITAdminRole, DeveloperRole)
            .Build();
    }

    public static AuthorizationPolicy ProjectShowAllProjectsPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy AppManagePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole, AnalystRole, ITAdminRole, DeveloperRole)
            .Build();
    }

    public static AuthorizationPolicy ApiKeysPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Same roles as RecommendationsManagePolicy, so viewing is no wider than managing.
    /// </summary>
    public static AuthorizationPolicy RecommendationsViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy AlertViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(UserRole, DeveloperRole, AnalystRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ExportDataPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(UserRole, DeveloperRole, AnalystRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy DataManagementPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(ITAdminRole, DeveloperRole, AdministratorRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ManageTenantsPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// Only ITAdminRole is accepted; TenantAdminRole does not satisfy this policy.
    /// </summary>
    public static AuthorizationPolicy ManageGlobalApiKeysPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(ITAdminRole)
            .Build();
    }

    public static AuthorizationPolicy TenantAdminPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ExceptionViewPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(DeveloperRole, TenantAdminRole)
            .Build();
    }

    public static AuthorizationPolicy ImpersonateRolePolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .Build();
    }

    /// <summary>
    /// All requirements must hold together: the TenantAdmin role plus IsValdetorSAAS being true at
    /// request time. While the flag is false, every user is refused.
    /// </summary>
    public static AuthorizationPolicy PreReleasedFeaturesPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .RequireAssertion(x => IsValdetorSAAS)
            .Build();
    }

    /// <summary>
    /// Same requirements as PreReleasedFeaturesPolicy, under a separate policy name.
    /// </summary>
    public static AuthorizationPolicy ValdetorAdminPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .RequireAssertion(x => IsValdetorSAAS)
            .Build();
    }

    /// <summary>
    /// No role is needed; any authenticated user passes while IsDevelopment is true.
    /// </summary>
    public static AuthorizationPolicy IsDevelopmentPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireAssertion(x => IsDevelopment)
            .Build();
    }

    /// <summary>
    /// The email test is a case-sensitive suffix match on the Email claim. A missing claim gives
    /// null, and the == true comparison turns that into a refusal.
    /// </summary>
    public static AuthorizationPolicy ValdetorEmployeeAdminPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(TenantAdminRole)
            .RequireAssertion(x => x.User.GetUserEmail()?.EndsWith("vendor.example") == true)
            .Build();
    }

    public static AuthorizationPolicy LoggedInPolicy()
    {
        var tenant = ValdetorSecrets.Instance;

        // Accepts every defined role except NoRole, so a user whose only role is NOROLE is
        // refused.
        return new AuthorizationPolicyBuilder()
            .RequireAuthenticatedUser()
            .RequireRole(ITAdminRole, DeveloperRole, ChatUserRole, UserRole, AnalystRole, AdministratorRole, TenantAdminRole)
            .Build();
    }
}
