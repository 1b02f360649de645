/*
 * Holds a project's id and name with its tenant's id and name; both ids may be null.
 */
using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class ProjectAndTenant
	{
		public Guid? ProjectId { get; set; }
        public string ProjectName { get; set; }
        public Guid? TenantId { get; set; }
        public string TenantName { get; set; }
	}
}
