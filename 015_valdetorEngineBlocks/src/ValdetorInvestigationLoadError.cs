/*
 * Describes one problem met while loading an investigation. It records the tenant, investigation,
 * notebook and block involved, both as object references and as separate ids and names, together
 * with the operator name, the error message and any exception raised.
 */
using System;
using valdetor.Types;

namespace valdetor.Engine.Blocks
{
    public class ValdetorInvestigationLoadError
    {
        public EntityTypeEnum EntityType { get; set; }

        public string TenantName { get; set; }

        public ValdetorInvestigation Investigation { get; set; }

        public Guid InvestigationId { get; set; }

        public string InvestigationName { get; set; }

        public Guid NotebookId { get; set; }

        public string NotebookName { get; set; }

        public ValdetorNotebook Notebook { get; set; }

        public BaseBlock Block { get; set; }

        public Guid BlockId { get; set; }

        public string BlockTitle { get; set; }

        public string BlockOperatorName { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Ex { get; set; }
    }
}
