using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;

namespace valdetor.Shared.Models
{
    /// <summary>
    /// Represents a block that has a related notebook (typically LogZoom blocks)
    /// </summary>
    public class BlockRelatedNotebook
    {
        /// <summary>
        /// The ID of the block this notebook relates to
        /// </summary>
        public Guid BlockId { get; set; }

        /// <summary>
        /// The title/name of the block
        /// </summary>
        public string BlockTitle { get; set; }

        /// <summary>
        /// The related notebook
        /// </summary>
        public ValdetorNotebook RelatedNotebook { get; set; }

        /// <summary>
        /// Optional navigation links (e.g., link to LogZoom page)
        /// Each link is a tuple of (EntityType, EntityId)
        /// </summary>
        public List<(EntityTypeEnum EntityType, Guid EntityId)> NavigationLinks { get; set; }
    }
}
