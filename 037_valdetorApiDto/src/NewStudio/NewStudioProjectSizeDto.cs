using System.Text.Json.Serialization;

namespace valdetor.Api.Dto.NewStudio
{
	/// <summary>
	/// Wire DTO for the project profile's size classification. Mirrors the persistence-layer
	/// <c>valdetor_API.Service.Model.NewStudio.NewStudioProjectSize</c> enum, kept distinct so
	/// serialisation concerns stay on the DTO side. The frontend and the agent prompt rail
	/// consume this enum directly: classification thresholds (how big the dataset is) drive
	/// caching strategy and runtime budgets in the agent.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum NewStudioProjectSizeDto
	{
		/// <summary>
		/// Names are the JSON values and must stay aligned with the persistence-layer enum this
		/// mirrors. Renaming or removing a member breaks both the frontend and the agent that read
		/// these values.
		/// </summary>
		Small,
		Large,
		ExtraLarge,
		Huge,
		Gigantic
	}
}
