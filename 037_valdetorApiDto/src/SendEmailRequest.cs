namespace valdetor.Api.Dto
{
	/// <summary>
	/// Request DTO for sending an email
	/// </summary>
	public record SendEmailRequest
	{
		/// <summary>
		/// The unique session id used to authenticate the request
		/// </summary>
		public Guid? session_id { get; set; }

		/// <summary>
		/// The HTML of the message with in line content
		/// </summary>
		public required string HtmlContent { get; set; }

		/// <summary>
		/// The subject of the email
		/// </summary>
		public required string Subject { get; set; }

		/// <summary>
		/// The lisy of emails we want the system to send to
		/// </summary>
		public required string[] ToEmails { get; set; }
	}
}
