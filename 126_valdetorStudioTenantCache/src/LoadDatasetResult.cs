/*
 * Holds a dataset load's outcome: event log, cache item, success flag and error message.
 */
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Studio.TenantCache;

public class LoadDatasetResult
{
    public SuperLog EventLog { get; set; }
    public EventLogCacheItem CacheItem { get; set; }

    public bool Success { get; set; }
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Stores and logs the message without changing Success, then returns this instance so callers
    /// can chain or return it.
    /// </summary>
    public LoadDatasetResult SetError(string errorMessage)
    {
        ErrorMessage = errorMessage;
        Log.Error(errorMessage);
        return this;
    }
}
