namespace valdetor.Api.Dto.Copilot
{
    /// <summary>
    /// Status of ASPEN CoPilot run
    /// </summary>
    public enum CoPilotRunStatusEnum
    {
        /// <summary>
        /// No member is zero, so an unset default matches no state.
        /// </summary>
        Failed = -1,
        Completed = 1,
        Processing = 2
    }
}
