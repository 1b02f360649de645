/*
 * Holds a FinOps URL, tenant id, client application id and client secret as plain strings.
 */
namespace valdetor.Gateway.Models.Options.Dynamics365FinOps
{
    public class Dynamics365FinOpsOptions
    {
        public string ClientSecret { get; set; }
        public string ClientApplicationId { get; set; }
        public string FinOpsUrl { get; set; }
        public string TenantId { get; set; }
    }
}
