using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Database table access for the tag_object table.
    /// </summary>
	public class TagObjectRepository : RepositoryPermissioned<TblTagObject>
	{
		/// <summary>
		/// All table access comes from RepositoryPermissioned with the given permission profile.
		/// </summary>
		public TagObjectRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }
	}
}
