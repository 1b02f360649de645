using Microsoft.Playwright;

namespace valdetor.Studio.ActionSteps.Insights;

/// <summary>
/// How the report renderers start their headless Chromium. ChromiumExecutablePath is a setting
/// (environment variable CHROMIUM_EXECUTABLE_PATH, e.g. Debian's /usr/bin/chromium); when it is not
/// set, Playwright uses the browser it manages itself.
/// </summary>
public static class PlaywrightLaunch
{
    public static string? ChromiumExecutablePath { get; set; } = Environment.GetEnvironmentVariable("CHROMIUM_EXECUTABLE_PATH");

    public static BrowserTypeLaunchOptions HeadlessOptions() => new()
    {
        Headless = true,
        ExecutablePath = string.IsNullOrWhiteSpace(ChromiumExecutablePath) ? null : ChromiumExecutablePath
    };
}
