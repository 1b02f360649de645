namespace valdetor.DatabaseRepository.Implementation
{
    /// <summary>
    /// A tenant's chosen AI mode, read together with where the choice came from. Without the origin, "never
    /// chosen" and "deliberately switched off" render identically.
    /// </summary>
    public sealed record TenantAiChoice(AiChoice Choice, AiChoiceOrigin Origin)
    {
        /// <summary>
        /// True when the choice is Off, whatever its origin.
        /// </summary>
        public bool IsOff => Choice == AiChoice.Off;
    }
}
