namespace valdetor.DataDesigner.Common;

/// <summary>
/// Represents the result of a JSON documentation creation operation.
/// </summary>
public class CreateJsonResult
{
    /// <summary>
    /// The result status of the operation.
    /// </summary>
    public JsonResultEnum Result { get; private set; }

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; private set; }

    /// <summary>
    /// Success message to display to the user.
    /// </summary>
    public string? SuccessMessage { get; private set; }

    /// <summary>
    /// Sets the result to success.
    /// </summary>
    /// <returns>This instance for method chaining.</returns>
    public CreateJsonResult SetSuccess()
    {
        // The success message is left as it was, so a value from an earlier call would remain.
        Result = JsonResultEnum.Success;
        return this;
    }

    /// <summary>
    /// Sets the result to success with a message.
    /// </summary>
    /// <param name="successMessage">The success message to display.</param>
    /// <returns>This instance for method chaining.</returns>
    public CreateJsonResult SetSuccess(string successMessage)
    {
        // Setters return this so a result can be built and returned in one expression.
        SuccessMessage = successMessage;
        Result = JsonResultEnum.Success;
        return this;
    }

    /// <summary>
    /// Sets the result to error with a message.
    /// </summary>
    /// <param name="errorMessage">The error message describing the failure.</param>
    /// <returns>This instance for method chaining.</returns>
    public CreateJsonResult SetError(string errorMessage)
    {
        // Result and message change together; a caller that finds Error can rely on ErrorMessage
        // being set.
        Result = JsonResultEnum.Error;
        ErrorMessage = errorMessage;
        return this;
    }

    /// <summary>
    /// Sets the result to indicate no changes were needed.
    /// </summary>
    /// <returns>This instance for method chaining.</returns>
    public CreateJsonResult SetNoChangesNeeded()
    {
        // Returned when the JSON is newer than its query, meaning the file was deliberately not
        // regenerated.
        Result = JsonResultEnum.NoChangesNeeded;
        return this;
    }
}
