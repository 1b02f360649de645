/*
 * Event payload carrying a TblTenant record in CurrentTenant.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.Shared.Events;

public class TenantLoadedEvent
{
    public TblTenant CurrentTenant { get; set; }
}
