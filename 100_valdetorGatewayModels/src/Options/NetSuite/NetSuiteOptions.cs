using System;
using System.Collections.Generic;

namespace valdetor.Gateway.Models.Options.NetSuite
{
    public class NetSuiteOptions
    {
        /// <summary>
        /// NetSuite api version. Currently contains 2018 for 2018.2+ ERP databases and 2 for 2018.1. 
        /// </summary>
        public int Version { get; set; }       
        /// <summary>
        /// When set, login is asked for at run time rather than read only from Login.
        /// </summary>
        public bool PromptForLogin { get; set; }
        public NetSuiteLoginOptions Login { get; set; }

        /// <summary>
        /// Its purpose is to be the database name in our datasource naming convention.
        /// Don't use it for any functional NetSuite purposes.  
        /// It should be the same as Netsuite Datasource Name
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// Defaults to true, so settings that leave out this field use restlets.
        /// </summary>
        public bool UseRestlet { get; set; } = true;
        /// <summary>
        /// Keyed by restlet name, each entry with its own script id and deploy number.
        /// </summary>
        public IDictionary<string /* restlet name */, NetSuiteRestletOptions> RestletOptions { get; set; }

        /// <summary>
        /// Left here for backward compatibility.
        /// USE 'RestletOptions' PROPERTY!!!
        /// </summary>
        [Obsolete("Use RestletOptions instead")]
        public string RestletScriptId { get; set; }

        /// <summary>
        /// Left here for backward compatibility.
        /// USE 'RestletOptions' PROPERTY!!!
        /// </summary>
        [Obsolete("Use RestletOptions instead")]
        public string RestletDeployNumber { get; set; }
    }
}
