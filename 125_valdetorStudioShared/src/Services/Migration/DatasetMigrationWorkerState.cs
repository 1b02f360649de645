/*
 * Worker lifecycle states; pre-scan and confirmation states follow Failed, numbered 4 to 6.
 */
using System.Collections.Concurrent;

namespace valdetor.Studio.Shared.Services.Migration
{
    public enum DatasetMigrationWorkerState
    {
        NotStarted,
        Running,
        Completed,
        Failed,
        PreScanning,
        PreScanComplete,
        AwaitingUserConfirmation
    }
}
