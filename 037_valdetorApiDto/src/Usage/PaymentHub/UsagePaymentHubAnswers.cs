namespace valdetor.Api.Dto.Usage.PaymentHub
{
	/// <summary>
	/// Answer constants shared between the gateway and the payment service. Kept
	/// in lockstep with FB.PaymentHubTopLevelPageFilter (valdetor_API/Filters).
	/// </summary>
	public static class UsagePaymentHubAnswers
	{
		/// <summary>
		/// HTTP status code the gateway returns when the user navigated to a terminal
		/// payment-hub page but the FB-side PaymentHubCheckoutLatestStatusModel has
		/// Confirmed=false. This is a semantic guard (terminal but not confirmed is
		/// "checkout not completed"), not literally RFC 2616 Precondition Required —
		/// 425 is the closest IANA-assigned code. The frontend treats this code as the
		/// signal to fetch the latest checkout status and render the right terminal
		/// page (success / failed / pending) instead of the permanent error page.
		/// </summary>
		public const int NotCompletedStatusCode = 425;

		/// <summary>
		/// Machine-readable error code returned alongside <see cref="NotCompletedStatusCode"/>.
		/// Must equal FB.PaymentHubTopLevelPageFilter.PaymentNotCompletedCode.
		/// </summary>
		public const string PaymentNotCompleted = "payment_not_completed";
	}
}
