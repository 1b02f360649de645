using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard.Panels.Map
{
    /// <summary>
    /// Panel definition for Dashboard Map
    /// </summary>
    public class DashboardPanelWorldMap : DashboardPanelBase
    {
        /// <inheritdoc/>
        public override Type GetDisplayComponentType()
        {
            // The renderer resolves this type to draw the map panel.
            return typeof(WorldMapDashboardComponent);
        }
        /// <inheritdoc/>
        public override string GetPanelTypeDisplayName()
        {
            return "World Map";
        }

        /// <inheritdoc/>
        public override bool IsDataTypeValid(Type dataType)
        {
            // Only accept Dictionary of extra options
            return (dataType == typeof(Dictionary<string, object>));
        }

        /// <inheritdoc/>
        public override bool IsDataValid(object data)
        {
            // Null settings are rejected, so the map component never needs to handle a missing
            // dictionary from a valid panel.
            if (data == null)
                return (false);

            // Only valid if ExtraOptions contains properly typed data
            if (!IsDataTypeValid(data.GetType()))
                return (false);

            // Keys are not checked here; a wrong MapType is only detected when the options are
            // loaded.
            return (true);
        }

        /// <inheritdoc/>
        public override int DefaultSizeX { get; set; } = 6;
        /// <inheritdoc/>
        public override int DefaultSizeY { get; set; } = 6;
    }
}
