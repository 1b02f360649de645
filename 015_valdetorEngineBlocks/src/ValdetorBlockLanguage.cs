namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// Defines the language that is used to store blocks in JSON string.
    /// </summary>
    public record ValdetorBlockLanguage
    {
        /// <summary>
        /// The name of the block, used to map blocks to DeserializeObject, blocks can't change names as it will break out the system.
        /// </summary>
        public string BlockTypeName { get; set; }

        /// <summary>
        /// Name of the operator if it has one, null otherwise
        /// </summary>
        public string OperatorName { get; set; }

        /// <summary>
        /// Settings in JSON format for the block, will be left as an empty string if the block doesn't need to store anything
        /// </summary>
        public string BlockSettings { get; set; }
    }
}
