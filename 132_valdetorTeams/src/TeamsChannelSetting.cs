using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Teams
{
	/// <summary>
	/// Represents a single Teams channel configuration entry with its associated webhook URL.
	/// </summary>
	public record TeamsChannelSetting
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TeamsChannelSetting"/> class with default values.
		/// </summary>
		public TeamsChannelSetting()
		{
			// Stored in UTC, not local time. Only this constructor assigns it, because the setter
			// is private.
			DateCreated = DateTime.UtcNow;
			// The deserializer also runs this constructor, so a fresh Id is generated and then
			// replaced by the JSON "id" value when present. Entries read without "id" keep the new
			// one.
			Id = Guid.NewGuid();
		}

		/// <summary>
		/// Gets or sets the unique identifier of the Teams channel setting.
		/// </summary>
		[JsonPropertyName("id")]
		[Description("The unique identifier of the Teams channel setting.")]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the name of the Teams channel.
		/// </summary>
		[JsonPropertyName("name")]
		[Description("The name of the Teams channel.")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the webhook URL for the Teams channel.
		/// </summary>
		[JsonPropertyName("webhook")]
		[Description("The webhook URL for the Teams channel.")]
		public string Webhook { get; set; }

		/// <summary>
		/// Gets the date and time when this channel setting was created.
		/// </summary>
		[JsonPropertyName("dateCreated")]
		[Description("The date and time when this channel setting was created.")]
		public DateTime DateCreated { get; private set; }
	}
}
