using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Teams
{
	/// <summary>
	/// Represents the Teams tenant settings containing a collection of Teams channel configurations.
	/// </summary>
	public record TeamsTenantSetting
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TeamsTenantSetting"/> class with default values.
		/// </summary>
		public TeamsTenantSetting()
		{
			// When the JSON has no "channels" property, this empty list stays. A "channels": null
			// value replaces it with null through the public setter.
			Channels = new List<TeamsChannelSetting>();
		}

		/// <summary>
		/// Gets or sets the list of Teams channel settings for this tenant.
		/// </summary>
		[JsonPropertyName("channels")]
		[Description("The list of Teams channel settings for this tenant.")]
		public List<TeamsChannelSetting> Channels { get; set; }
	}
}
