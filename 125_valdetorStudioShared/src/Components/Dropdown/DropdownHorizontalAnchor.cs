namespace valdetor.Studio.Shared.Components.Dropdown
{
    /// <summary>
    /// Horizontal anchor point for the dropdown panel relative to its trigger element.
    /// </summary>
    public enum DropdownHorizontalAnchor
    {
        /// <summary>Panel aligns to the left edge of the trigger.</summary>
        Left,

        /// <summary>Panel aligns to the right edge of the trigger.</summary>
        Right,

        /// <summary>Panel is horizontally centred on the trigger.</summary>
        Center
    }

    /// <summary>
    /// Vertical anchor point for the dropdown panel relative to its trigger element.
    /// </summary>
    public enum DropdownVerticalAnchor
    {
        /// <summary>Panel appears above the trigger.</summary>
        Top,

        /// <summary>Panel appears below the trigger.</summary>
        Bottom,

        /// <summary>Panel is vertically centred on the trigger.</summary>
        Center
    }
}
