using Microsoft.AspNetCore.Components;
using valdetor.Studio.Shared.Sections;

namespace valdetor.Studio.Shared.Layout
{
    [Layout(typeof(ValdetorLayout))]
    public partial class DashboardLayout : LayoutComponentBase
    {
    }
}
