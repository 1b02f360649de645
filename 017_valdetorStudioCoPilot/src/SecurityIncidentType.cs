namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// Kinds of security incidents detected in Copilot input or output.
    /// </summary>
    public enum SecurityIncidentType
    {
        /// <summary>
        /// Explicit values keep stored or logged incident codes stable if members are reordered.
        /// </summary>
        PromptInjectionAttempt = 0,
        SuspiciousFileContent = 1,
        ExcessiveSpecialCharacters = 2,
        ContentTooLong = 3,
        SystemInstructionLeak = 4,
        UnauthorizedRoleChange = 5,
        ContextExtractionAttempt = 6,
        StructuralManipulationAttempt = 7
    }

    /// <summary>
    /// Kinds of content that are validated for security.
    /// </summary>
    public enum SecurityValidationType
    {
        /// <summary>
        /// Each value names the source of the checked content: user prompt, file, base knowledge or
        /// model reply.
        /// </summary>
        UserPromptValidation = 0,
        FileContentValidation = 1,
        BaseKnowledgeValidation = 2,
        AIResponseValidation = 3
    }
}
