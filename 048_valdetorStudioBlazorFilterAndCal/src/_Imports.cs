using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Blazor.FilterAndCalculatorComponents;

/// <summary>
/// Empty component; it declares no members and renders nothing itself.
/// </summary>
public partial class _Imports
{
}
