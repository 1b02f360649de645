/*
 * Has the same four string settings as Dynamics365FinOpsOptions but is a separate type with no
 * shared base.
 */
namespace valdetor.Gateway.Models.Options.Dynamics365SCM
{
    public class Dynamics365SCMOptions
    {
        public string FinOpsUrl { get; set; }
        public string TenantId { get; set; }
        public string ClientApplicationId { get; set; }
        public string ClientSecret { get; set; }
    }
}
