namespace valdetor.AutomatedActions.Models
{
    /// <summary>
    /// Data transfer object representing an action entity to be deployed.
    /// </summary>
    public record ActionEntityDto
    {
        /// <summary>
        /// Action entity ID.
        /// </summary>
        public System.Guid ActionEntityId { get; init; }

        /// <summary>
        /// Action definition ID.
        /// </summary>
        public required System.Guid EntityId { get; set; }

        /// <summary>
        /// Entity type (CalculatedColumn, Filter, Chart, etc.).
        /// </summary>
        public required string EntityType { get; set; }
    }
}
