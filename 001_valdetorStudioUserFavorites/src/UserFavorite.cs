/*
 * A plain data record that ties a user and a tenant to one favourited entity by its id and kind.
 */
using System;

namespace valdetor.Studio.UserFavorites
{
	public class UserFavorite
	{
		/// <summary>
		/// Every id here defaults to Guid.Empty until it is assigned.
		/// </summary>
		public Guid UserFavoriteId { get; set; } = Guid.Empty;

		public Guid EntityId { get; set; } = Guid.Empty;

		public Guid UserId { get; set; } = Guid.Empty;

		/// <summary>
		/// Defaults to Unknown, the zero value, until a real kind is set.
		/// </summary>
		public FavoriteEntity EntityType { get; set; } = FavoriteEntity.Unknown;
		
		public Guid TenantId { get; set; } = Guid.Empty;
	}
}
