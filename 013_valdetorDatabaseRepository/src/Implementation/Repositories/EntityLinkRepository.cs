/*
 * Stores directed links from a source object id to a target object id. Every method is async and
 * awaits EF Core's async query and save calls. Links can be read all at once, by source, by target
 * or by the exact pair. Each delete method first loads the matching rows, then removes them. It
 * saves only when at least one row was found, so a call that matches nothing makes no write.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class EntityLinkRepository : RepositoryPermissioned<TblEntityLink>
    {
        public EntityLinkRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        public async Task<TblEntityLink> AddEntityLinkAsync(TblEntityLink tblEntityLink)
        {
            // Any DateCreated set by the caller is overwritten with the current UTC time.
            tblEntityLink.DateCreated = DateTime.UtcNow;
            Context.TblEntityLinks.Add(tblEntityLink);
            await Context.SaveChangesAsync();
            // Returns the same instance that was passed in, now saved and carrying the new
            // DateCreated.
            return tblEntityLink;
        }

        public async Task<List<TblEntityLink>> GetAllLinkedEntitiesAsync()
        {
            return await Context.TblEntityLinks.ToListAsync();
        }

        public async Task<List<TblEntityLink>> GetAllLinkedEntitiesBySourceIdAsync(Guid sourceLinkId)
        {
            return await Context.TblEntityLinks.Where(e => e.SourceObjectId == sourceLinkId).ToListAsync();
        }

        public async Task<List<TblEntityLink>> GetAllLinkedEntitiesByTargetIdAsync(Guid targetLinkId)
        {
            return await Context.TblEntityLinks.Where(e => e.TargetObjectId == targetLinkId).ToListAsync();
        }

        public async Task<TblEntityLink> GetLinkedEntityByIdAsync(Guid sourceLinkId, Guid targetLinkId)
        {
            // null when no link runs from this source to this target; if the pair occurs more than
            // once, only the first row found is returned.
            return await Context.TblEntityLinks.FirstOrDefaultAsync(e => e.SourceObjectId == sourceLinkId && e.TargetObjectId == targetLinkId);

        }

        public async Task DeleteAllLinkedEntitiesBySourceIdAsync(Guid sourceLinkId)
        {
            var linkedEntities = await Context.TblEntityLinks.Where(e => e.SourceObjectId == sourceLinkId).ToListAsync();
            // With no matching rows the save is skipped, so deleting links for a source that has
            // none costs only the read.
            if (linkedEntities?.Count > 0)
            {
                Context.TblEntityLinks.RemoveRange(linkedEntities);
                await Context.SaveChangesAsync();
            }
        }

        public async Task DeleteAllLinkedEntitiesByTargetIdAsync(Guid targetLinkId)
        {
            var linkedEntities = await Context.TblEntityLinks.Where(e => e.TargetObjectId == targetLinkId).ToListAsync();
            if (linkedEntities?.Count > 0)
            {
                Context.TblEntityLinks.RemoveRange(linkedEntities);
                await Context.SaveChangesAsync();
            }
        }

        public async Task DeleteLinkedEntityByIdAsync(Guid sourceLinkId, Guid targetLinkId)
        {
            // Only a single row is removed even if the pair occurs more than once.
            var entitylink = await Context.TblEntityLinks.FirstOrDefaultAsync(e => e.SourceObjectId == sourceLinkId && e.TargetObjectId == targetLinkId);
            if (entitylink != null)
            {
                Context.TblEntityLinks.Remove(entitylink);
                await Context.SaveChangesAsync();
            }
        }

        public async Task DeleteLinkedEntitiesByIdAsync(Guid sourceLinkId, List<Guid> targetLinkIds)
        {
            // EF Core turns Contains into an SQL IN list, so an empty targetLinkIds matches
            // nothing and nothing is deleted; links from the source to other targets are kept.
            var linkedEntities = await Context.TblEntityLinks.Where(e => targetLinkIds.Contains(e.TargetObjectId) && e.SourceObjectId == sourceLinkId).ToListAsync();
            if (linkedEntities?.Count > 0)
            {
                Context.TblEntityLinks.RemoveRange(linkedEntities.ToArray());
                await Context.SaveChangesAsync();
            }
        }
    }
}
