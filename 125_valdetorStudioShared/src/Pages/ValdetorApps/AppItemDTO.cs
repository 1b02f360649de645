/*
 * Holds an app item's editable fields and fills them from a database row through ConvertToDTO,
 * keeping that row alongside.
 */
using System;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
	public record AppItemDTO
	{
		public AppItemDTO() { }
		public Guid ItemId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public decimal Order { get; set; }
		public Guid? EntityId { get; set; }
		public EntityType EntityType { get; set; }
		public Guid? CategoryId { get; set; }
		public bool IsDeleted { get; set; }
		public TblAppItem TblAppItem { get; set; }

		/// <summary>
		/// A null row leaves every property unchanged, so a fresh instance keeps its defaults.
		/// </summary>
		internal void ConvertToDTO(TblAppItem tblAppItem)
		{
			if (tblAppItem != null)
			{
				ItemId = tblAppItem.AppItemId;
				Title = tblAppItem.Title;
				Description = tblAppItem.Description;
				Order = tblAppItem.ItemOrder;
				CategoryId = tblAppItem.AppItemCategoryId;
				EntityId = tblAppItem.EntityId;
				// The stored value is cast straight to the enum, without checking it matches a
				// defined member.
				EntityType = (EntityType)tblAppItem.EntityType;
				TblAppItem = tblAppItem;
			}
		}
	}
}
