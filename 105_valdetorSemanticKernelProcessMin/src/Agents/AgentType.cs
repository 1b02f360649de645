/*
 * Names two agent roles, DataAnalyst and Builder, plus an Unknown value.
 */
namespace valdetor.SemanticKernel.ProcessMining.Agents;

public enum AgentType
{
    DataAnalyst,
    Builder,
    Unknown
}
