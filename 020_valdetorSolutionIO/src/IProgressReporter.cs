namespace valdetor.SolutionIO
{
    /// <summary>
    /// Interface for reporting detailed progress from SolutionIO operations.
    /// Implementing classes can display progress in their preferred UI (console Write(), UI updates, etc.)
    /// </summary>
    public interface IProgressReporter
    {
        /// <summary>
        /// Reports detailed progress for an operation
        /// </summary>
        /// <param name="description">Description of the current operation</param>
        /// <param name="current">Current step/item number</param>
        /// <param name="total">Total steps/items</param>
        void ReportDetailProgress(string description, int current, int total);

        /// <summary>
        /// Clears the progress display (useful for console implementations)
        /// </summary>
        void ClearDetailProgress();
    }
}
