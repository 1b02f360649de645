namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Interaction pattern of a workflow gate (Gated Agent Protocol): who leads the gate and whether
/// it advances on its own. WorkflowLoader maps the YAML names AILead, Autonomous and UserLead here.
/// </summary>
public enum GateType
{
    /// <summary>Type A: the AI analyses and presents, the user confirms.</summary>
    AILead,

    /// <summary>Type B: the AI completes the gate on its own and it advances automatically.</summary>
    Autonomous,

    /// <summary>Type C: the user gives the input, the AI validates it.</summary>
    UserLead
}
