/*
 * Pairs a Guid, display text and any payload object; a select item hands this record to its add
 * and remove callbacks.
 */
using System;

namespace valdetor.Super.Components.Selector
{
    public record SuperSelectorDataItem
    {
        public SuperSelectorDataItem(Guid id, string displayText, object item)
        {
            Id = id;
            DisplayText = displayText;
            Item = item;
        }

        public string DisplayText { get; init; }

        public object Item { get; init; }

        public Guid Id { get; init; }
    }
}
