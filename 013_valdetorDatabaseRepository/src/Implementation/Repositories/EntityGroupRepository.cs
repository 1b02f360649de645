/*
 * Keeps rows that tie an entity id to a group id, tagged with an integer entity type. Add stamps
 * the creation time in UTC and saves at once. The lookups filter by group, by entity, by the pair
 * or by type. Remove finds its row through GetGroup and reports whether anything was deleted.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class EntityGroupRepository : RepositoryPermissioned<TblEntityGroup>
    {
        public EntityGroupRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        public TblEntityGroup Add(Guid groupId, Guid entityId, int entitytype)
        {
            // There is no check for an existing row with the same group and entity, so calling
            // this twice gives two rows.
            var tblEntityGroup = new TblEntityGroup()
            {
                DateCreated = DateTime.UtcNow,
                GroupId = groupId,
                EntityId = entityId,
                EntityType = entitytype,

            };
            Context.TblEntityGroups.Add(tblEntityGroup);
            Context.SaveChanges();
            return tblEntityGroup;
        }

        public TblEntityGroup GetGroup(Guid groupId, Guid entityId)
        {
            // When several rows share the pair, only the first one found is returned.
            return Context.TblEntityGroups.FirstOrDefault(x => x.GroupId == groupId && x.EntityId == entityId);
        }

        public TblEntityGroup GetGroupByEntityId(Guid entityId)
        {
            // An entity can belong to several groups, as GetAllGroupsByEntityId shows, so this
            // returns just one of them, or null.
            return Context.TblEntityGroups.FirstOrDefault(x => x.EntityId == entityId);
        }

        public List<TblEntityGroup> GetAllGroups()
        {
            return Context.TblEntityGroups.ToList();
        }

        public List<TblEntityGroup> GetAllGroupsById(Guid groupId)
        {
            return Context.TblEntityGroups.Where(x => x.GroupId == groupId).ToList();
        }

        public List<TblEntityGroup> GetAllGroupsByEntityId(Guid entityId)
        {
            return Context.TblEntityGroups.Where(x => x.EntityId == entityId).ToList();
        }

        public List<TblEntityGroup> GetAllGroupsByEntityType(int entityType)
        {
            return Context.TblEntityGroups.Where(x => x.EntityType == entityType).ToList();
        }


        public bool Remove(Guid groupId, Guid entityId)
        {
            // Only the row GetGroup finds is deleted, so any other rows with the same pair remain.
            var entityGroup = GetGroup(groupId, entityId);
            if (entityGroup != null)
            {
                Context.TblEntityGroups.Remove(entityGroup);
                Context.SaveChanges();
                return true;
            }
            // false means no row matched, and SaveChanges was not called.
            return false;
        }
    }
}
