using System.Linq;

namespace valdetor.Blazor.Gridstack.Grid
{
  public class GridOptions
  {
    public int MinRow { get; set; } = 0;
		public string ItemClass { get; set; } = "grid-stack-item";

		/// <summary>
		/// Column must agree with MaxW and MaxH in GridItemOptions, whose default of 12 matches
		/// this value.
		/// </summary>
		public int Column { get; set; } = 12;

    public bool Animate { get; set; } = false;
    
    
    public string PlaceholderClass { get; set; } = "grid-stack-placeholder";
    
    public string PlaceholderText { get; set; } = "";

    /// <summary>
    /// Handle is a CSS selector, so the leading dot is required; dragging starts from an item's
    /// content area.
    /// </summary>
    public string Handle { get; set; } = ".grid-stack-item-content";

    public string HandleClass { get; set; } = "panel-drag-handle";

    public bool Auto { get; set; } = true;

    /// <summary>
    /// Width in pixels, used together with DisableOneColumnMode for narrow layouts.
    /// </summary>
    public int MinWidth { get; set; } = 768;

    public bool Float { get; set; } = true;

    /// <summary>
    /// Zero leaves the row count unbounded, as does MinRow 0 for the lower limit.
    /// </summary>
    public int MaxRow { get; set; } = 0;
    
    public bool DisableOneColumnMode { get; set; } = true;

    public string Margin { get; set; } = "0";

    public string CellHeight { get; set; } = "150px";

    /// <summary>
    /// This is a field rather than a property, and its lowercase name is the one the grid script
    /// expects.
    /// </summary>
    public bool alwaysShowResizeHandle = true;

    /// <summary>
    /// Gets or sets a flag to disable the grid from being changed at all - if this is true then 
    /// static grid will be ignored and the grid will never allow editing of the panels.
    /// </summary>
    public bool StaticGrid { get; set; } = true;
  }
}
