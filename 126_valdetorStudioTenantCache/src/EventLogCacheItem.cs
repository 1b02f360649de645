/*
 * Bundles one SuperLog event log with the dataset, tenant and project records it belongs to, so
 * they can be stored and handed out together as a single cache item.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.TenantCache;

public class EventLogCacheItem
{
    public EventLogCacheItem(SuperLog eventLog, TblDataset tblDataset, TblTenant tblTenant, TblProject tblProject)
    {
        EventLog = eventLog;
        TblDataset = tblDataset;
        TblTenant = tblTenant;
        TblProject = tblProject;
    }

    public SuperLog EventLog { get; init; }
    public TblDataset TblDataset { get; init; }
    public TblTenant TblTenant { get; init; }
    public TblProject TblProject { get; init; }
}
