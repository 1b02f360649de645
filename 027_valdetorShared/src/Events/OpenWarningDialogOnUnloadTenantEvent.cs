/*
 * Event payload carrying only a tenant name, as a string.
 */
namespace valdetor.Shared.Events;

public class OpenWarningDialogOnUnloadTenantEvent
{
    public string TenantName { get; set; }
}
