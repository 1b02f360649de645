using Microsoft.AspNetCore.Components;

namespace valdetor.Blazor.Gridstack.Grid;

/// <summary>
/// Being a record, two items compare equal when Options, Content and ComponentRef all match.
/// ComponentRef is assigned only inside this assembly.
/// </summary>
public record GridItem
{
    /// <summary>Grid item options.</summary>
    public GridItemOptions Options { get; set; }

    /// <summary>Draggable and resizable content.</summary>
    public RenderFragment? Content { get; set; }

    /// <summary>Use this to operate with the component based on its reference.</summary>
    /// <example>
    /// <code>
    /// GridStackGridItem _myGridItem;
    /// 
    /// &lt;GridItem @ref="_myGridItem"&gt;
    ///     &lt;div@ref="_myGridItem.ItemContainerRef" style="height: 150px; background-color: forestgreen;"&gt;
    ///     &lt;/div&gt;
    /// &lt;/GridItem&gt;
    /// </code>
    /// </example>
    public GridStackGridItem? ComponentRef { get; internal set; }
}
