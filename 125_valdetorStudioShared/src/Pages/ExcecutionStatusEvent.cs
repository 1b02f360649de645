using System;

namespace valdetor.Studio.Shared.Pages
{
    /// <summary>
    /// An execution status of an entity (a block) to show on its panel in place of its content,
    /// as ErrorEvent carries an error.
    /// </summary>
    public class ExcecutionStatusEvent
    {
        public Guid EntityId { get; set; }

        public string StatusMessage { get; set; }
    }
}
