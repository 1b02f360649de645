/*
 * Converts user favorite rows from the database into UserFavorite objects and back. Reads copy the
 * ID and owner fields directly and parse the stored EntityType text into the FavoriteEntity enum,
 * leaving the enum's default value when the text does not parse. SaveFavorite writes the enum's
 * name as that text, so a favorite saved with a defined enum value reads back with the same entity
 * type. Removal goes straight to the repository by favorite ID.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.SuperLogging;
using valdetor.Studio.UserFavorites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SolutionIO
{
    public class UserFavoriteIO
    {
        private readonly ValdetorDatabase _db;

        public UserFavoriteIO(ValdetorDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// A null result and an empty result from the repository both yield a new empty list, so
        /// callers never receive null.
        /// </summary>
        public List<UserFavorite> GetFavoriteByUserId(Guid userId)
        {
            List<TblUserFavorite> favorites = _db.UserFavorites.GetByUserId(userId);
            
            if(favorites == null || favorites.Any() == false)
            {
                return new List<UserFavorite>();
            }
            
            List<UserFavorite> userFavorite = new List<UserFavorite>();
            
            foreach (var favorite in favorites)
            {
                UserFavorite fav = new UserFavorite()
                {
                    TenantId = favorite.TenantId,
                    EntityId = favorite.EntityId,
                    UserFavoriteId = favorite.TblUserFavoriteId,
                    UserId = favorite.UserId
                };

                // Parse entity type to enum if possible
                if (Enum.TryParse<FavoriteEntity>(favorite.EntityType, out FavoriteEntity entityType))
                {
                    fav.EntityType = entityType;
                }
                
                userFavorite.Add(fav);
            }
            
            return userFavorite;
        }

        /// <summary>
        /// Returns the user's favorite for the entity, or null.
        /// </summary>
        public UserFavorite? GetFavoriteByEntity(Guid userId, Guid entityId)
        {
            // A null from the repository is passed through as null rather than as an empty
            // favorite.
            TblUserFavorite? result = _db.UserFavorites.GetByEntityId(userId, entityId);

            if (result == null) 
            {
                return null;
            }

            var entity = new UserFavorite()
            {
                TenantId = result.TenantId,
                EntityId = result.EntityId,
                UserFavoriteId = result.TblUserFavoriteId,
                UserId = result.UserId
            };

            // Parse entity type to enum if possible
            if (Enum.TryParse<FavoriteEntity>(result.EntityType, out FavoriteEntity entityType))
            {
                entity.EntityType = entityType;
            }

            return entity;
        }

        /// <summary>
        /// Each call inserts a new row under a freshly generated ID and copies that ID back onto
        /// the passed object, which is then returned. No check for an existing favorite of the same
        /// entity is made here. The entity type is stored as the text of the enum value.
        /// </summary>
        public UserFavorite SaveFavorite(UserFavorite userFavorite)
        {
            if (userFavorite == null)
            {
                throw new ArgumentNullException(nameof(userFavorite));
            }

            TblUserFavorite tblUserFavorite = new TblUserFavorite()
            {
                TenantId = userFavorite.TenantId,
                EntityId = userFavorite.EntityId,
                EntityType = $"{userFavorite.EntityType}",
                TblUserFavoriteId = Guid.NewGuid(),
                UserId = userFavorite.UserId
            };

            _db.UserFavorites.Add(tblUserFavorite);
            userFavorite.UserFavoriteId = tblUserFavorite.TblUserFavoriteId;

            return userFavorite;
        }

        /// <summary>
        /// Deletes by the favorite's own ID, the value SaveFavorite assigns, not by entity ID.
        /// </summary>
        public void RemoveFavorite(Guid userFavoriteId)
        {
            _db.UserFavorites.Remove(userFavoriteId);
        }
    }
}
