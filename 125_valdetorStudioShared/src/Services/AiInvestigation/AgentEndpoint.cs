/*
 * Value records holding a container's state and an agent's address.
 */
namespace valdetor.Studio.Shared.Services.AiInvestigation;

/// <summary>
/// Container name and base URL default to null when omitted.
/// </summary>
public record ContainerState(string State, string ContainerName = null, string BaseUrl = null);
public record AgentEndpoint(string BaseUrl, string ContainerName, int HostPort);
