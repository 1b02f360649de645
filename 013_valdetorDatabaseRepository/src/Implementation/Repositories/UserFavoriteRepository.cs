using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Implementation Overview:
	/// Implementation of repository for user favorites data access.
	/// </summary>
	public class UserFavoriteRepository : RepositoryPermissioned<TblUserFavorite>
	{
		#region Constructor

		/// <summary>
		/// Every query and save here goes through the Context supplied to the base class with this
		/// permission profile.
		/// </summary>
		public UserFavoriteRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets a user favorite by ID.
		/// </summary>
		public TblUserFavorite Get(Guid userFavoriteId)
		{
			return Context.TblUserFavorites.FirstOrDefault(f => f.TblUserFavoriteId == userFavoriteId);
		}

		/// <summary>
		/// Gets a user's favorite by entity ID.
		/// </summary>
		public TblUserFavorite GetByEntityId(Guid userId, Guid entityId)
		{
			// Returns the user's row holding the entity, or null when none does.
			return Context.TblUserFavorites.FirstOrDefault(f => f.UserId == userId && f.EntityId == entityId);
		}

		/// <summary>
		/// Gets all user favorites for a user.
		/// </summary>
		public List<TblUserFavorite> GetByUserId(Guid userId)
		{
			return Context.TblUserFavorites.Where(f => f.UserId == userId).ToList();
		}

		/// <summary>
		/// Adds a user favorite.
		/// </summary>
		public TblUserFavorite Add(TblUserFavorite userFavorite)
		{
			Context.TblUserFavorites.Add(userFavorite);
			// Each add saves at once, so a failed insert throws here and nothing stays pending in
			// the context.
			Context.SaveChanges();
			return userFavorite;
		}

		/// <summary>
		/// Removes a user favorite.
		/// </summary>
		public void Remove(Guid userFavoriteId)
		{
			var favorite = Get(userFavoriteId);
			// An unknown id is a silent no-op: nothing is removed and no save runs.
			if (favorite != null)
			{
				Context.TblUserFavorites.Remove(favorite);
				Context.SaveChanges();
			}
		}

		#endregion
	}
}
