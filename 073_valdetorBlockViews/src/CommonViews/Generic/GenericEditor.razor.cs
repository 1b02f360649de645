using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews.CommonViews.Generic
{
    public partial class GenericEditor : ComponentBase
    {
    }
}
