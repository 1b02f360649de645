namespace valdetor.AMCharts
{
    public partial class _Imports
    {
    }
}
