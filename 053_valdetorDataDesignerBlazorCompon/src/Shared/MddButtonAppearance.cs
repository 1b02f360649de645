using Microsoft.AspNetCore.Components;

namespace valdetor.DataDesigner.Blazor.Components.Shared {
    
    
    /// <summary>
    /// Visual treatment for an MDD button.
    /// </summary>
    public enum MddButtonAppearance {
        
        /// <summary>
        /// Being zero, Accent is what an unset or default appearance value means.
        /// </summary>
        Accent = 0,
        
        Neutral = 1,
        
        Ghost = 2,
    }
}
