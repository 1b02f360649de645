using System.Runtime.CompilerServices;
using Bunit;

namespace valdetor.Tests;

/// <summary>
/// bUnit waits one second by default for what a component renders asynchronously; a full parallel
/// run on a loaded machine can take longer, so every wait of the suite gets 30 seconds.
/// </summary>
internal static class BunitWaits
{
    [ModuleInitializer]
    internal static void LongerDefaultWait() => BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
}
