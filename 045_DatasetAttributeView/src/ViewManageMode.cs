/// <summary>
/// Enum with two values, Add and Edit, for the view management mode.
/// </summary>
public enum ViewManageMode
{
    Add, Edit
}
