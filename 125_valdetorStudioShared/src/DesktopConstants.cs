/*
 * Holds a fixed email address and a fixed user Guid as shared values.
 */
using System;

namespace valdetor.Studio.Shared
{
	public static class DesktopConstants
	{
		public const string DefaultEmail = "desktopuser@studio.example";
		public static readonly Guid UserId = Guid.Parse("9A1ABA5A-FE8C-498F-9ABD-77701FCC670D");
	}
}
