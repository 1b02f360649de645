/*
 * Immutable record describing one backup run; the required modifier makes every object initializer
 * set all five properties.
 */
using System;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public record BackupRunInfo
    {
        public required string FileName { get; init; }
        public required DateTime Timestamp { get; init; }
        public required long SizeBytes { get; init; }
        public required string Status { get; init; }
        public required bool HasLog { get; init; }
    }
}
