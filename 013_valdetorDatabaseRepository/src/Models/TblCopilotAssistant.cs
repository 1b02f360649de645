/*
 * Describes one assistant: its name, system message, description, model settings and audit stamps.
 * It can be scoped to a project or marked global, and it can sit under a parent assistant.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public class TblCopilotAssistant
{
    public Guid CopilotAssistantId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? ProjectId { get; set; }

    public bool IsGlobal { get; set; }

    public string AssistantName { get; set; }

    public string SystemMessage { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// LLM model name (e.g. "gpt-4o"). References TblLlmModels.Model. Provider is derived from TblLlmModels.Provider.
    /// </summary>
    public string Model { get; set; }

    public double? Temperature { get; set; }

    public string CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public bool ValdetorControlled { get; set; }

    public string AssistantTypename { get; set; }

    /// <summary>
    /// ParentId names another assistant row. Parent holds that row, and InverseParent holds the
    /// rows pointing back here, so assistants form a tree.
    /// </summary>
    public Guid? ParentId { get; set; }

    /// <summary>
    /// LlmModelId and LlmModel link to a model row, alongside the separate Model name string.
    /// </summary>
    public Guid? LlmModelId { get; set; }

    public string ContextType { get; set; }

    public virtual TblLlmModel LlmModel { get; set; }

    public virtual TblCopilotAssistant Parent { get; set; }

    public virtual TblProject Project { get; set; }

    public virtual ICollection<TblCopilotAssistant> InverseParent { get; set; } = new List<TblCopilotAssistant>();
}
