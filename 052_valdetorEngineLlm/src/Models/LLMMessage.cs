using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Llm.Models
{
	/// <summary>
	/// Represents a content part in a message (supports multimodal content).
	/// </summary>
	public class LLMContentPart
	{
		/// <summary>
		/// The type of content: "text" or "image_url".
		/// </summary>
		public string Type { get; set; } = "text";

		/// <summary>
		/// Text content when Type is "text".
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Image URL when Type is "image_url".
		/// </summary>
		public LLMImageUrl ImageUrl { get; set; }
	}

	/// <summary>
	/// Represents an image URL for vision models.
	/// </summary>
	public class LLMImageUrl
	{
		/// <summary>
		/// URL to the image or base64 encoded image data.
		/// Supported formats: PNG, JPEG, GIF, WEBP
		/// </summary>
		public string Url { get; set; } = string.Empty;

		/// <summary>
		/// Detail level for vision processing: low, high, or auto.
		/// </summary>
		public string Detail { get; set; }
	}

	/// <summary>
	/// Represents a message in a conversation with an LLM.
	/// </summary>
	public class LLMMessage
	{
		/// <summary>
		/// The text content of the message.
		/// For single content messages, use this property directly.
		/// For multimodal messages (text + images), use ContentParts instead.
		/// </summary>
		public string Content { get; set; } = string.Empty;

		/// <summary>
		/// The role of the message sender (System, User, or Assistant).
		/// </summary>
		public LLMMessageRole Role { get; set; }

		/// <summary>
		/// Metadata, ContentParts, ToolCalls and ToolCallId have no defaults and may be null.
		/// Content defaults to an empty string, so a message built with neither Content nor
		/// ContentParts carries empty text.
		/// </summary>
		public Dictionary<string, object> Metadata { get; set; }

		/// <summary>
		/// Multimodal content parts for messages containing text and/or images.
		/// When set, Content property should be null or empty.
		/// </summary>
		public List<LLMContentPart> ContentParts { get; set; }

		/// <summary>
		/// Tool call ID this message is responding to (used when Role = Tool).
		/// </summary>
		public string ToolCallId { get; set; }

		/// <summary>
		/// Tool calls made by the assistant (populated from response, used in multi-turn).
		/// </summary>
		public List<LLMToolCall> ToolCalls { get; set; }
	}
}
