using Microsoft.AspNetCore.Components;

namespace valdetor.DataDesigner.Blazor.Models {
    
    
    /// <summary>
    /// Kind of tab shown in the tab strip.
    /// </summary>
    public enum MddTabType {
        
        /// <summary>
        /// File is zero, so it is the default tab type.
        /// </summary>
        File = 0,
        
        Welcome = 1,
        
        DatabaseBrowser = 2,
        
        DataSources = 3,
        
        Databases = 4,
        
        Agent = 5,
        
        DatabaseAssistant = 6,
        
        CliInfo = 7,
        
        LocalModelSetup = 8,
        
        /// <summary>
        /// Add new kinds after this one so existing numeric values keep their meaning.
        /// </summary>
        LocalSqlAssistant = 9,
    }
}
