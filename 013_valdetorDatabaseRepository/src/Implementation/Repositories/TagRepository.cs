using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Database table access for the tag table.
    /// </summary>
	public class TagRepository : RepositoryPermissioned<TblTag>
	{
		public TagRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }

		/// <summary>
		/// This function gets the system tags for a given entity id type
		/// </summary>
		/// <param name="entityTypeId">The type of entity we want the system tags for</param>
		/// <returns>The array of tags are returned</returns>
		public TblTag[] GetSystemTags(int entityTypeId)
		{
			var data = Context.TblTags.Where(t => t.EntityTypeId == entityTypeId && t.IsSystemTag == true);
			return data.ToArray();
		}

		/// <summary>
		/// Get the system tag identifier assuming the system tag already exists.
		/// </summary>
		public TblTag GetSystemTagByName(int entityTypeId, string tagName)
		{
			// Names are trimmed and lowercased before matching, so stored tag names must also be
			// lowercase to be found.
			var lowerTageName = tagName.Trim().ToLowerInvariant();
			var data = Context.TblTags
				.Where(t => t.EntityTypeId == entityTypeId && t.IsSystemTag == true
					&& t.TagName == lowerTageName);
			return data.FirstOrDefault();
		}

		/// <summary>
		/// Gets the system tag by name, and creates it if it does not yet exist.
		/// </summary>
		public TblTag AddSystemTag(int entityId, String tagName)
		{
			// Trimmed and lowercased so that "Foo " and "foo" resolve to the same system tag.
			var tageName = tagName.Trim().ToLowerInvariant();
			var currentTag = GetSystemTagByName(entityId, tageName);
			if (currentTag != null)
			{
				return currentTag;
			}

			var tag = new TblTag
			{
				TagId = Guid.NewGuid(),
				EntityTypeId = entityId,
				IsSystemTag = true,
				TagName = tageName
			};
			// The new tag is only added to the context; it is not saved until the caller calls
			// SaveChanges.
			Context.TblTags.Add(tag);
			return tag;
		}

		/// <summary>
		/// Get list of Tags for an entity Type
		/// </summary>
		public TblTag[] GetTenantTags(int entityTypeId, Guid tenantId, bool includeSystemTags)
		{
			// With system tags included, this tenant's tags and all system tags are returned; system
			// tags created by AddSystemTag have no tenant id set.
			if (includeSystemTags == true)
			{
				var data = Context.TblTags.Where(t => t.EntityTypeId == entityTypeId 
					&& (t.TenantId == tenantId || t.IsSystemTag == true));
				return data.ToArray();
			}
			else
			{
				var data = Context.TblTags.Where(t => t.EntityTypeId == entityTypeId
					&& t.TenantId == tenantId
					&& t.IsSystemTag == false);
				return data.ToArray();
			}
		}

		/// <summary>
		/// Get the tag with the given name, but only if one exist.  This is a query to used to determine if a given tag exists.
		/// </summary>
		/// <param name="entityTypeId">The entityTypeId we want tags for</param>
		/// <param name="tagName">The tagname to look for</param>
		/// <returns>The tag object if one exists, otherwise null is returned.</returns>
		public TblTag GetTenantTagByName(int entityTypeId, Guid tenantId, String tagName)
		{
			// Matches both system and tenant tags owned by this tenant, since IsSystemTag is not
			// filtered.
			var lowerTageName = tagName.Trim().ToLowerInvariant();
			var data = Context.TblTags
				.Where(t => t.EntityTypeId == entityTypeId 
					&& t.TenantId == tenantId
					&& t.TagName == lowerTageName);
			return data.FirstOrDefault();
		}

		/// <summary>
		/// Adds the tag into the system, assuming it does not already exist
		/// </summary>
		/// <param name="tagName">The tag name we are adding</param>
		/// <returns>The tag object is returned</returns>
		public TblTag AddTenantTag(int entityId, Guid tenantId, String tagName)
		{
			// first get the system tag (cause system tags trump tenant tags
			var tageName = tagName.Trim().ToLowerInvariant();
			// A system tag of the same name is returned instead of creating a tenant tag.
			var systemTag = GetSystemTagByName(entityId, tageName);
			if (systemTag != null)
			{
				return systemTag;
			}

			// create a new tag for this tenant
			var tag = new TblTag
			{
				TagId = Guid.NewGuid(),
				EntityTypeId = entityId,
				IsSystemTag = false,
				TagName = tageName,
				TenantId = tenantId
			};
			Context.TblTags.Add(tag);
			return tag;
		}

		/// <summary>
		/// Get the tags on a given object, this is a very quick query.
		/// </summary>
		/// <param name="objectId">The id of the object we want tags for</param>
		public TblTag[] GetTagsForObject(Guid objectId)
		{
			// Returns one entry per tag_object row, so a tag attached twice appears twice.
			var data = Context.TblTagObjects.Where(to => to.ObjectId == objectId)
				.Select(to => to.Tag);
			return data.ToArray();
		}

		/// <summary>
		/// Add a System tag into the system, and place it on a given object.
		/// </summary>
		/// <param name="objectId">The object we are adding the tag to</param>
		/// <param name="tagName">The name of the tag we are adding</param>
		public TblTag AddSystemTagForObject(Guid objectId, int entityId, string tagName)
		{
			var tageName = tagName.Trim().ToLowerInvariant();
			// AddSystemTag repeats this lookup, so this check only saves a second call.
			var tag = GetSystemTagByName(entityId, tageName);
			if (tag == null)
			{
				tag = AddSystemTag(entityId, tageName);
			}
			var newObject = new TblTagObject
			{
				ObjectId = objectId,
				TagId = tag.TagId
			};
			// No check for an existing tag_object row, so calling twice attaches the tag twice.
			Context.TblTagObjects.Add(newObject);
			return tag;
		}

		/// <summary>
		/// Add a tenant tag onto an object
		/// </summary>
		/// <param name="objectId">The object we are adding the tag to.</param>
		/// <param name="tagName">The tag we are adding</param>
		public TblTag AddTenantTagForObject(Guid objectId, int entityId, Guid tenantId, string tagName)
		{
			var tageName = tagName.Trim().ToLowerInvariant();
			// Lookup order is system tag, then this tenant's tag, then a new tenant tag, so a
			// system tag always takes precedence over a tenant tag of the same name.
			var tag = GetSystemTagByName(entityId, tageName);
			if (tag == null)
			{
				tag = GetTenantTagByName(entityId, tenantId, tageName);
				if (tag == null)
				{
					tag = AddTenantTag(entityId, tenantId, tageName);
				}
			}
			var newObject = new TblTagObject
			{
				ObjectId = objectId,
				TagId = tag.TagId
			};
			// The tag and link are only staged; a tag created here gets its TagId before saving,
			// so the link can reference it in the same SaveChanges.
			Context.TblTagObjects.Add(newObject);
			return tag;
		}
	}
}
