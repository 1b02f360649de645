using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Table of chatbot result records.
/// </summary>
public partial class TblChatbotResult
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The prompt sent to the chatbot AI.
    /// </summary>
    public string? Prompt { get; set; }

    /// <summary>
    /// The time the prompt was submitted to the chatbot AI.
    /// </summary>
    public DateTime PromptSent { get; set; }

    /// <summary>
    /// The user that sent the prompt.
    /// </summary>
    public Guid? PromptUserId { get; set; }

    /// <summary>
    /// The tenant of the user that sent the prompt.
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// The completion received back from the chatbot AI.
    /// </summary>
    public string? Completion { get; set; }

    /// <summary>
    /// The time the chatbot AI completion response was received.
    /// </summary>
    public DateTime? CompletionReceived { get; set; }

    /// <summary>
    /// The chatbot AI completion response ID value. Unique ID for this chatbot interaction.
    /// </summary>
    public string? CompletionId { get; set; }

    /// <summary>
    /// The result of the chatbot AI completion, success or failure.  Not yet implemented.
    /// </summary>
    public string? CompletionResult { get; set; }

    /// <summary>
    /// The model name provided back from the chatbot AI response.
    /// </summary>
    public string? ModelName { get; set; }

    /// <summary>
    /// The entity JSON if you ask the chatbot AI to generate a workbook block.
    /// </summary>
    public string? EntityJson { get; set; }

    /// <summary>
    /// The result from parsing out the entity JSON.
    /// </summary>
    public string? EntityResult { get; set; }

    /// <summary>
    /// The result of validating the JSON workbook block the chatbot AI came back with.
    /// </summary>
    public string? ValidationResult { get; set; }

    /// <summary>
    /// Validation results.
    /// </summary>
    public string? ValidationJson { get; set; }

    /// <summary>
    /// Validation changelog.
    /// </summary>
    public string? ValidationChangelog { get; set; }

    /// <summary>
    /// Chatbot response, TRUE = thumb up, FALSE = thumb dow, NULL, no response.
    /// </summary>
    public bool? UserLike { get; set; }

    /// <summary>
    /// User feedback text they entered.
    /// </summary>
    public string? UserFeedback { get; set; }

    /// <summary>
    /// The NEW entity ID after the chatbot response was applied.
    /// </summary>
    public Guid? EntityId { get; set; }

    /// <summary>
    /// The license ID that made the chatbot request.
    /// </summary>
    public string? LicenseId { get; set; }

    /// <summary>
    /// The user email that made the chatbot request.
    /// </summary>
    public string? LicenseUserEmail { get; set; }

    /// <summary>
    /// The license type that made the chatbot request.
    /// </summary>
    public string? LicenseType { get; set; }

    /// <summary>
    /// The dataset schema that was sent with the chatbot request.
    /// </summary>
    public string? DatasetSchema { get; set; }

    /// <summary>
    /// Parent entity ID of EntityId.
    /// </summary>
    public Guid? ParentEntityId { get; set; }

    /// <summary>
    /// The parent entity name.
    /// </summary>
    public string? ParentEntityName { get; set; }

    /// <summary>
    /// The type of request: Block, Block.Update, Node, Node.Update, Selector, Table, Workbook, Feedback.
    /// </summary>
    public string? RequestType { get; set; }

    /// <summary>
    /// Error messages.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Who reviewed the results of the AI request.
    /// </summary>
    public string? ReviewedBy { get; set; }

    /// <summary>
    /// Time the request was reviewed.
    /// </summary>
    public DateTime? ReviewedTime { get; set; }

    /// <summary>
    /// Outcome of the AI request.
    /// </summary>
    public string? Outcome { get; set; }
}
