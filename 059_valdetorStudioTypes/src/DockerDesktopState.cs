/*
 * Possible Docker Desktop states, numbered from 0 in declaration order.
 */
namespace valdetor.Studio.Types;

public enum DockerDesktopState
{
    Missing,
    NotRunning,
    Running,
    NeedsReopen,
    Unknown
}
