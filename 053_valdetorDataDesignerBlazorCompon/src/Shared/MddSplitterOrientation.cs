using Microsoft.AspNetCore.Components;

namespace valdetor.DataDesigner.Blazor.Components.Shared {
    
    
    /// <summary>
    /// Orientation for an MDD splitter.
    /// </summary>
    public enum MddSplitterOrientation {
        
        /// <summary>
        /// Being zero, Horizontal is what a default orientation value means.
        /// </summary>
        Horizontal = 0,
        
        Vertical = 1,
    }
}
