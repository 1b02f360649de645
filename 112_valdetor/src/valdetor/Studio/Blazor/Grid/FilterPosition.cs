namespace valdetor.Studio.Blazor.Grid;

/// <summary>
/// Left is 0, so an unset FilterPosition defaults to Left.
/// </summary>
public enum FilterPosition
{
    /// <summary>
    /// Filter menu appears on the left hand column of Filtered Column Header.
    /// </summary>
    Left,

    /// <summary>
    /// Filter menu appears on the right hand column of Filtered Column Header.
    /// </summary>
    Right
}
