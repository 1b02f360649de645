/*
 * Request for a copilot run on a thread, holding the copilot and thread ids, the message, an
 * optional session id and the same optional context strings as CoPilotEnvironmentInfo.
 */
using System;
namespace valdetor.Engine.StudioApi.Models.Copilot
{
    public class CoPilotRunRequest
    {
        public Guid? session_id { get; set; } = null;

        public string copilot_id { get; set; }

        public string thread_id { get; set; }

        public string message { get; set; }

        public string tenant_name { get; set; } = null;

        public string user_name { get; set; } = null;

        public string user_email { get; set; } = null;

        public string product_name { get; set; } = null;

        public string license_email { get; set; } = null;

        public string analysis_name { get; set; } = null;

        public string dataset_name { get; set; } = null;

        public string source_url { get; set; } = null;

        public string product_version { get; set; } = null;

        /// <summary>
        /// Starts at 0.2 unless the caller sets another value.
        /// </summary>
        public double temperature { get; set; } = 0.2;
    }
}
