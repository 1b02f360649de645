using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Per-factory LLM license controls. When <see cref="IsBlocked"/> is true the factory has LLM providers
/// disabled. When <see cref="ModelsRestricted"/> is true, only models in <see cref="AllowedModels"/> may run.
/// </summary>
public sealed record LlmLicenseControlRow(
	bool IsBlocked,
	bool ModelsRestricted,
	IReadOnlyList<string> AllowedModels);
