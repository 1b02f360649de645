namespace valdetor.Studio.DashboardComponents
{
    /// <summary>
    /// Options every dashboard component shares: the panel title and the chart height.
    /// </summary>
    public class BaseOptions
    {
        public string Title { get; set; }

        public string Height { get; set; }
    }
}
