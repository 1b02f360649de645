using System;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// View data for one category of app items. AppDTO treats two instances as the same category
    /// when their CategoryId matches, not by record equality.
    /// </summary>
    public record AppCategoryDTO
    {
        private Guid categoryId;
        private string title;
        private string description;
        private decimal order;
        private bool isDeleted;
        private TblAppItemCategory tblAppCategory;

        /// <summary>
        /// Constructor
        /// </summary>
        public AppCategoryDTO()
        {
        }

        /// <summary>
        /// Gets or Sets the category id
        /// </summary>
        public Guid CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }

        /// <summary>
        /// Gets or Sets the title
        /// </summary>
        public string Title
        {
            get => title;
            set => title = value;
        }

        /// <summary>
        /// Gets or Sets the description
        /// </summary>
        public string Description
        {
            get => description;
            set => description = value;
        }

        /// <summary>
        /// Gets or Sets the order
        /// </summary>
        public decimal Order
        {
            get => order;
            set => order = value;
        }

        /// <summary>
        /// Gets or Sets the isDeleted flag
        /// </summary>
        public bool IsDeleted
        {
            get => isDeleted;
            set => isDeleted = value;
        }

        /// <summary>
        /// Gets or Sets the TblAppCategory
        /// </summary>
        public TblAppItemCategory TblAppCategory
        {
            get => tblAppCategory;
            set => tblAppCategory = value;
        }

#nullable enable
        /// <summary>
        /// A null record leaves every property unchanged. IsDeleted is not read from the record, so
        /// it keeps its current value, false on a new instance.
        /// </summary>
        internal void ConvertToDTO(TblAppItemCategory? tblAppItemCategory)
        {
            if (tblAppItemCategory != null)
            {
                // This id is the key AppDTO uses to drop repeated categories.
                CategoryId = tblAppItemCategory.AppItemCategoryId;
                Title = tblAppItemCategory.Title;
                Description = tblAppItemCategory.Description;
                Order = tblAppItemCategory.CategoryOrder;
                TblAppCategory = tblAppItemCategory;
            }
        }
#nullable restore
    }
}
