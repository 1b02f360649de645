namespace valdetor.DatabaseRepository.Repositories
{
	/// <summary>
	/// A repository whose reads and writes are checked against the caller's permission profile.
	/// </summary>
	public interface IRepositoryPermissioned<TEntity> where TEntity : class
	{
	}
}
