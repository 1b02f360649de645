/*
 * Holds request values for ASP.NET Core MVC model binding: a request missing Entity, Id or Tenant
 * fails validation, while InvestigationId and PostFix may be left out.
 */
namespace valdetor.Studio.Website.ControllerModels
{
    public class QueryParameters
    {
        [Microsoft.AspNetCore.Mvc.ModelBinding.BindRequired]
        public string Entity { get; set; }

        [Microsoft.AspNetCore.Mvc.ModelBinding.BindRequired]
        public System.Guid Id { get; set; }

        [Microsoft.AspNetCore.Mvc.ModelBinding.BindRequired]
        public string Tenant { get; set; }

        public System.Guid? InvestigationId { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null when the request leaves it out.
        /// </summary>
        public string PostFix { get; set; } = string.Empty;
    }
}
