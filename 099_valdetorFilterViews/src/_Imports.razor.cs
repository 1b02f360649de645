namespace valdetor.FilterViews
{
    /// <summary>
    /// An empty component class under the _Imports name. It has no members and renders nothing.
    /// </summary>
    public partial class _Imports
    {
    }
}
