using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Entity type for catalog lookup rows: Dashboard = 1, Analysis = 2, Page = 3, Action = 4.
/// </summary>
public enum EntityType
{
	/// <summary>
	/// These numbers are stored in catalog rows, so changing them would break the mapping of
	/// existing rows.
	/// </summary>
	Dashboard = 1,
	Analysis = 2,
	Page = 3,
	Action = 4
}
