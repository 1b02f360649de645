namespace valdetor.Studio.Types
{
    using System.Diagnostics;

    /// <summary>
    /// This helper is used to obtain the version of the valdetor Studio and Data Designer.
    /// For .NET 8, this method uses the Process class to get the main module file and then
    /// checks for the version in FileVersionInfo.
    /// </summary>
    public class ProductVersionHelper
    {
        /// <summary>
        /// Gets the Product Version by checking the .NET 8 FileVersionInfo.
        /// </summary>
        /// <returns>String containing the version number of the Product (Studio or Data Designer).</returns>
        public static string GetVersion()
        {
            // Returns ProductVersion, whereas SetProductVersion stores FileVersion, so the two can
            // differ. The main module is the host executable, which is dotnet.exe when launched
            // through dotnet.
            var location = Process.GetCurrentProcess()?.MainModule?.FileName;
            if (location != null)
            {
                FileVersionInfo? fileVersionInfo = FileVersionInfo.GetVersionInfo(location);
                if (fileVersionInfo?.ProductVersion != null)
                {
                    return fileVersionInfo.ProductVersion;
                }
            }
            // Used when there is no main module or it carries no version resource.
            return "N/A";
        }
    }
}
