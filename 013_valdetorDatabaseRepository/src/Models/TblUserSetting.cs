/*
 * Stores one named string setting for a user, with an optional grouping category, its creation
 * time and a navigation property to the user; it has no separate id.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class TblUserSetting
    {
        public Guid UserId { get; set; }

        public string SettingName { get; set; }

        public string SettingValue { get; set; }

        /// <summary>
        /// Optional category for grouping related settings
        /// </summary>
        public string Category { get; set; }

        public DateTime DateCreated { get; set; }

        public virtual TblUser User { get; set; }

        public TblUserSetting()
        {

        }
    }
}
