/*
 * Holds secrets uploaded for a tenant as string key-value pairs, plus a separate name-value field
 * type.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Pages.Secrets
{
	public class UserSecretField
	{
		public UserSecretField()
		{
			// A random Id per instance tells apart fields with equal Name and Value.
			Id = Guid.NewGuid();
		}

		public string Name { get; set; }

		public string Value { get; set; }

		public Guid Id { get; private set; }

	}

	public class UserSecrets
	{
		public UserSecrets()
		{
			// Stamped in UTC at construction and set nowhere else.
			DateCreated = DateTime.UtcNow;
		}

		public string TenantName { get; set; }

		public DateTime DateCreated { get; private set; }

		public string UploadedByUserId { get; set; }

		public string AdditionalInfo { get; set; }

		/// <summary>
		/// The constructor leaves this unset, so it is null until assigned.
		/// </summary>
		public Dictionary<string, string> Secrets { get; set; }
	}
}
