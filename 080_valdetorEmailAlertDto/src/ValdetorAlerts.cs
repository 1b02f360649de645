/*
 * Top-level alert payload with a title, tenant name, item section, link and display limit.
 */
namespace valdetor.Email.Alert.Dto;

public class ValdetorAlerts
{
    public string Title { get; set; }
    public string TenantName { get; set; }

    public AlertSection Data { get; set; }

    public string Link { get; set; }

    public int MaxDisplayCount { get; set; }
}
