/*
 * Records one favorite of a user in a tenant, naming the item by a type string and an id, with no
 * navigation property tying it to a table.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class TblUserFavorite
    {
        public Guid TblUserFavoriteId { get; set; }

        public Guid TenantId { get; set; }

        public Guid UserId { get; set; }

        public string EntityType { get; set; }

        public Guid EntityId { get; set; }

        public DateTime DateCreated { get; set; }


        public TblUserFavorite()
        {

        }
    }
}
