/*
 * Declares a role's names and tests whether given role values of type T match it.
 */
namespace valdetor.Services.Impersonation
{
    public interface IRoleDefinition<T>
    {
        string GetRoleName();

        string GetRoleDisplayName();

        bool IsCurrentRole(T roleType);

        bool IsCurrentRoleOneOf(IEnumerable<T> roleTypes);
    }
}
