using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.SecretsVault
{
	/// <summary>
	/// The secrets of one database's tbl_secret_vault, loaded into a list and written through to
	/// the table. ValdetorSecrets and SqliteSecretsHelper share it.
	/// </summary>
	public class SecretStore
	{
		private readonly object sync = new object();

		protected string ConnectionString { get; private set; }

		protected bool UseSqlite { get; private set; }

		/// <summary>The secrets as last loaded and written by this instance.</summary>
		public List<TblSecretVault> SecretList { get; private set; } = new List<TblSecretVault>();

		protected void Open(string connectionString, bool useSqlite)
		{
			ConnectionString = connectionString;
			UseSqlite = useSqlite;
		}

		private ValdetorContext CreateContext()
		{
			if (string.IsNullOrEmpty(ConnectionString))
			{
				throw new InvalidOperationException("The secret vault has not been initialized with a database.");
			}

			var optionsBuilder = new DbContextOptionsBuilder<ValdetorContext>();
			if (UseSqlite)
			{
				optionsBuilder.UseSqlite(ConnectionString);
			}
			else
			{
				optionsBuilder.UseSqlServer(ConnectionString, x => x.EnableRetryOnFailure(10));
			}

			return new ValdetorContext(optionsBuilder.Options);
		}

		/// <summary>Reads every secret of the table into SecretList.</summary>
		public void LoadAll()
		{
			using var context = CreateContext();
			var secrets = context.TblSecretVaults.AsNoTracking().OrderBy(s => s.SecretName).ToList();
			lock (sync)
			{
				SecretList = secrets;
			}
		}

		/// <summary>The secret of that name (names match case-insensitively), or null.</summary>
		public TblSecretVault GetSecret(string name)
		{
			lock (sync)
			{
				return SecretList.FirstOrDefault(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>The value of the secret of that name, or null when there is none.</summary>
		public string GetSecretValue(string name)
		{
			return GetSecret(name)?.SecretValue;
		}

		/// <summary>Adds a secret; throws when one of that name exists.</summary>
		public void AddSecret(string name, string value)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			using var context = CreateContext();
			if (context.TblSecretVaults.Any(s => s.SecretName == name))
			{
				throw new InvalidOperationException($"The secret '{name}' already exists.");
			}

			var secret = new TblSecretVault { SecretName = name, SecretValue = value, DateCreated = DateTime.UtcNow };
			context.TblSecretVaults.Add(secret);
			context.SaveChanges();
			lock (sync)
			{
				SecretList.Add(secret);
			}
		}

		/// <summary>Changes the value of a secret; throws when there is none of that name.</summary>
		public void UpdateSecret(string name, string value)
		{
			using var context = CreateContext();
			var secret = context.TblSecretVaults.FirstOrDefault(s => s.SecretName == name)
				?? throw new KeyNotFoundException($"The secret '{name}' does not exist.");

			secret.SecretValue = value;
			secret.DateModified = DateTime.UtcNow;
			context.SaveChanges();
			lock (sync)
			{
				SecretList.RemoveAll(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
				SecretList.Add(secret);
			}
		}

		/// <summary>Deletes a secret; false when there was none of that name.</summary>
		public bool DeleteSecret(string name)
		{
			using var context = CreateContext();
			var secret = context.TblSecretVaults.FirstOrDefault(s => s.SecretName == name);
			lock (sync)
			{
				SecretList.RemoveAll(s => string.Equals(s.SecretName, name, StringComparison.OrdinalIgnoreCase));
			}

			if (secret == null)
			{
				return false;
			}

			context.TblSecretVaults.Remove(secret);
			context.SaveChanges();
			return true;
		}
	}
}
