/*
 * Record holding a named group's id, default flag and list of user items.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Components.UserGroup
{
	public record UserGroup
	{
		public List<UserGroupItem> Users { get; set; }

		public bool DefaultGroup { get; set; }

		public string Name { get; set; }

		public System.Guid Id { get; set; }
	}
}
