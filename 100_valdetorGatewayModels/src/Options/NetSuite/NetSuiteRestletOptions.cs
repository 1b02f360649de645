/*
 * Identifies one restlet by script id and deploy number; NetSuiteOptions keys these by restlet
 * name.
 */
namespace valdetor.Gateway.Models.Options.NetSuite
{
    public class NetSuiteRestletOptions
    {
        public string RestletScriptId { get; set; }
        public string RestletDeployNumber { get; set; }
        public bool LogSystemNotes { get; set; } = false;
    }
}
