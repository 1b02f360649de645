/*
 * Start and end instants, stored as JSON by TenantSetting's DateTimeRange accessors.
 */
namespace valdetor.Studio.SettingService.Settings
{
    public class DateTimeRange
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
