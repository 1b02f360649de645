using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using Microsoft.AspNetCore.Components;

namespace valdetor.FilterViews;

/// <summary>
/// Addes the filter to have the configuration view
/// </summary>
public partial class FilterGenericDisplay : ValdetorViewBase
{
    /// <summary>
    /// Always reports collapsed.
    /// </summary>
    public override bool IsCollapsed => true;

    protected override void OnInitialized()
    {
    }

    /// <summary>
    /// Forwards exceptions from the embedded CommonFilterDisplay to this view's own exception
    /// handling.
    /// </summary>
    private void HandleOnDisplayException(System.Exception ex)
    {
        RaiseException(ex);
    }
}
