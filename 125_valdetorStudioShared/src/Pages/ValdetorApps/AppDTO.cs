using System;
using System.Collections.Generic;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// AppDTO
    /// </summary>
    public record AppDTO
    {
        private Guid appId;
        private string title;
        private string description;
        /// <summary>
        /// Both lists start empty rather than null because ConvertToDTO calls Exists and Add on
        /// them without a null check.
        /// </summary>
        private List<AppCategoryDTO> categories = new List<AppCategoryDTO>();
        private List<AppItemDTO> appItems = new List<AppItemDTO>();
        private TblApp tblApp;

        /// <summary>
        /// Constructor
        /// </summary>
        public AppDTO()
        {
        }

        /// <summary>
        /// Gets or Sets the AppId
        /// </summary>
        public Guid AppId
        {
            get => appId;
            set => appId = value;
        }

        /// <summary>
        /// Gets or Sets the title
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Gets or Sets the Description
        /// </summary>
        public string Description
        {
            get => description;
            set => description = value;
        }

        /// <summary>
        /// Gets or Sets the Categories
        /// </summary>
        public List<AppCategoryDTO> Categories
        {
            get => categories;
            set => categories = value;
        }

        /// <summary>
        /// Gets or Sets the AppItems
        /// </summary>
        public List<AppItemDTO> AppItems
        {
            get => appItems;
            set => appItems = value;
        }

        /// <summary>
        /// Gets or Sets the TblApp
        /// </summary>
        public TblApp TblApp
        {
            get => tblApp;
            set => tblApp = value;
        }

        /// <summary>
        /// Copies a stored app into this object; a null record changes nothing. Lists are appended
        /// to, not cleared, so a second call keeps earlier entries and adds only ids not yet
        /// present.
        /// </summary>
        internal void ConvertToDTO(TblApp tblApp)
        {
            if (tblApp != null)
            {
                AppId = tblApp.AppId;
                Title = tblApp.Name;
                Description = tblApp.Description;
                TblApp = tblApp;

                if (tblApp.TblAppItemCategories != null)
                {
                    foreach (var appItemCategory in tblApp.TblAppItemCategories)
                    {
                        var appCategoryDTO = new AppCategoryDTO();
                        appCategoryDTO.ConvertToDTO(appItemCategory);
                        // Keeps the first category for each CategoryId in source order; later
                        // duplicates are dropped, whatever their other fields. Exists scans the
                        // list, so cost grows with the square of the count.
                        if (!Categories.Exists(x => x.CategoryId == appCategoryDTO.CategoryId))
                        {
                            Categories.Add(appCategoryDTO);
                        }
                    }
                }

                if (tblApp.TblAppItems != null)
                {
                    foreach (var tblAppItem in tblApp.TblAppItems)
                    {
                        var appItemDTO = new AppItemDTO();
                        appItemDTO.ConvertToDTO(tblAppItem);
                        // Same rule for items, keyed on ItemId.
                        if (!AppItems.Exists(x => x.ItemId == appItemDTO.ItemId))
                        {
                            AppItems.Add(appItemDTO);
                        }
                    }
                }
            }
        }
    }
}
