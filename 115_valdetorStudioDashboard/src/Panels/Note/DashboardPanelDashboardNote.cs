using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;

namespace valdetor.Studio.Dashboard.Panels.Note
{
    /// <summary>
    /// Panel definition for Dashboard Notes.
    /// </summary>
    public class DashboardPanelDashboardNote : DashboardPanelBase
    {
        /// <inheritdoc/>
        public override Type GetDisplayComponentType()
        {
            // The renderer resolves this type to draw the panel, so it must derive from a Blazor
            // component.
            return typeof(DashboardNoteComponent);
        }
        /// <inheritdoc/>
        public override string GetPanelTypeDisplayName()
        {
            return "Dashboard Note";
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
            // Null settings are rejected before the type check, since GetType on null would throw.
            if (data == null)
                return (false);

            // Only valid if ExtraOptions contains properly typed data
            if (!IsDataTypeValid(data.GetType()))
                return (false);

            // Contents of the dictionary are not checked; any key set of the accepted type passes.
            return (true);
        }

        /// <inheritdoc/>
        public override int DefaultSizeX { get; set; } = 2;
        /// <inheritdoc/>
        public override int DefaultSizeY { get; set; } = 2;
    }
}
