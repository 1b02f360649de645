/*
 * Describes one destination dataset by names, ids, service base URL and API key. Every property is
 * nullable and stays null until assigned.
 */
using System;

namespace valdetor.Engine.TranformData
{
    public class TargetDataset
    {
        public string? TargetName { get; set; } = null;

        public string? DatasetName { get; set; } = null;

        public Guid? DatasetId { get; set; } = null;

        public string? BaseUrl { get; set; } = null;

        public string? ApiKey { get; set; } = null;

        public Guid? TenantId { get; set; } = null;

        public Guid? ProjectId { get; set; } = null;
    }
}
