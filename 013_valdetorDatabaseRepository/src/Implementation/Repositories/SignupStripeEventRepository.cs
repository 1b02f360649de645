using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Records every Stripe webhook the sign-up service has received, keyed by Stripe's event id, so a
	/// redelivered (or replayed) event is recognised before it is acted on.
	///
	/// The caller must not assume the insert succeeded: if two deliveries of the same event arrive at the
	/// same instant, one of the inserts loses the race. That is exactly the event-id check, and the reason
	/// <see cref="TryRecordAsync"/> reports what happened rather than returning a bare entity.
	/// </summary>
	public class SignupStripeEventRepository
	{
		public SignupStripeEventRepository(ValdetorContext context)
		{
			ArgumentNullException.ThrowIfNull (context);

			Context = context;
		}

		/// <summary>
		/// Records the event if it has not been seen, and says which it was.
		///
		/// The check and the save are not wrapped in a transaction, so the event id is the backstop. If
		/// two deliveries of the same event arrive at once, the second insert loses on EventId and we
		/// re-read the row rather than report the insert as our own: the caller acts on Recorded, so it
		/// must reflect which copy survived.
		///
		/// <paramref name="utcNow"/> is a parameter, not read from the clock, so the timestamps can be
		/// asserted on in tests.
		/// </summary>
		public async Task<SignupStripeEventRecord> TryRecordAsync (string eventId, string eventType, string region,
				DateTime utcNow)
		{
			// Validated before any query so an over-long or blank id fails as an argument error
			// rather than as a database error.
			ThrowIfInvalidText (eventId, EventIdMaxLength, nameof (eventId));
			ThrowIfInvalidText (eventType, EventTypeMaxLength, nameof (eventType));
			ThrowIfInvalidRegion (region);

			// A fast path for ordinary redeliveries; the unique key on EventId, not this read,
			// decides a simultaneous pair.
			var existing = await GetAsync (eventId);

			if (existing is not null)
				return new SignupStripeEventRecord (existing, Recorded: false);

			var inserted = new TblSignupStripeEvent
			{
				EventId = eventId,
				EventType = eventType,
				Region = region,
				ReceivedAt = utcNow,
			};

			Context.TblSignupStripeEvents.Add (inserted);

			try
			{
				await Context.SaveChangesAsync();
			}
			catch (DbUpdateException error) when (UsageRepository.IsUniqueOrPrimaryKeyViolation (error))
			{
				// Detach rather than save the rejected insert again.
				Context.Entry (inserted).State = Microsoft.EntityFrameworkCore.EntityState.Detached;

				// Re-read without tracking: the rejected insert was detached above, so this
				// returns the row the other delivery saved, and Recorded is false because that
				// copy won.
				var winner = await GetAsync (eventId);

				// The duplicate-key error with no row to re-read is not the race this catch
				// handles, so it is rethrown rather than reported as a redelivery.
				if (winner is null)
					throw;

				return new SignupStripeEventRecord (winner, Recorded: false);
			}

			// Detached so the snapshot is unaffected by anything saved through this context later.
			Context.Entry (inserted).State = Microsoft.EntityFrameworkCore.EntityState.Detached;

			// Logged only on the path where this call inserted the row, so each event is logged as
			// recorded at most once.
			Log.Information ("SignupStripeEventRepository::TryRecordAsync event={EventId} type={EventType} region={Region}",
				eventId, eventType, region);

			return new SignupStripeEventRecord (inserted, Recorded: true);
		}

		/// <summary>
		/// The recorded event with Stripe's id, or null when it has not been seen.
		///
		/// Returns a detached snapshot rather than a tracked instance, so a later save on the same context
		/// does not pick up changes a caller makes to it. The record returned by
		/// <see cref="TryRecordAsync"/> is detached for the same reason.
		/// </summary>
		public async Task<TblSignupStripeEvent?> GetAsync (string eventId)
		{
			// Only emptiness is checked here; a lookup with an over-long id simply finds nothing.
			ArgumentException.ThrowIfNullOrWhiteSpace (eventId);

			return await Context.TblSignupStripeEvents
				.AsNoTracking()
				.FirstOrDefaultAsync (tbl_signup_stripe_event => tbl_signup_stripe_event.EventId == eventId);
		}

		/// <summary>
		/// Stamps the event finished, with the region the event was for.
		///
		/// <paramref name="utcNow"/> is a parameter, not read from the clock, so the timestamps can be
		/// asserted on in tests (see <see cref="TryRecordAsync"/>).
		///
		/// Completing an event clears any earlier error too, so the row never reports completed and failed
		/// at once.
		/// </summary>
		public async Task MarkProcessedAsync (string eventId, string? region, DateTime utcNow)
		{
			ThrowIfInvalidText (eventId, EventIdMaxLength, nameof (eventId));
			ThrowIfInvalidRegion (region);

			// One statement, so the row is never seen half-finished.
			var updated = await Context.TblSignupStripeEvents
				.Where (tbl_signup_stripe_event => tbl_signup_stripe_event.EventId == eventId)
				.ExecuteUpdateAsync (setters => setters
					.SetProperty (tbl_signup_stripe_event => tbl_signup_stripe_event.ProcessedAt, utcNow)
					.SetProperty (tbl_signup_stripe_event => tbl_signup_stripe_event.Region, region)
					.SetProperty (tbl_signup_stripe_event => tbl_signup_stripe_event.LastError, (string?) null));

			// ExecuteUpdateAsync returns the number of rows changed; zero means no row had this
			// event id.
			ThrowIfMissing (updated, eventId);

			Log.Information ("SignupStripeEventRepository::MarkProcessed event={EventId} region={Region}",
				eventId, region ?? "(none)");
		}

		/// <summary>
		/// Shelves the event after a pipeline failure, so the error is parked rather than allowed to throw
		/// out of the webhook and be treated as a delivery failure.
		///
		/// When no region is given, the stored region is kept as it is.
		/// </summary>
		public async Task RecordErrorAsync (string eventId, string? region, string error)
		{
			ThrowIfInvalidText (eventId, EventIdMaxLength, nameof (eventId));
			ThrowIfInvalidRegion (region);

			// Shortened rather than rejected: the error explains the failure but is not the failure, so a
			// message over the budget must not be what loses the report.
			var lastError = error.Length <= LastErrorMaxLength
				? error
				: error[..(LastErrorMaxLength - 3)] + "...";

			var updated = await Context.TblSignupStripeEvents
				.Where (tbl_signup_stripe_event => tbl_signup_stripe_event.EventId == eventId)
				.ExecuteUpdateAsync (setters => setters
					.SetProperty (tbl_signup_stripe_event => tbl_signup_stripe_event.LastError, lastError)
					.SetProperty (tbl_signup_stripe_event => tbl_signup_stripe_event.Region,
						tbl_signup_stripe_event => region ?? tbl_signup_stripe_event.Region));

			ThrowIfMissing (updated, eventId);

			Log.Fatal ("SignupStripeEventRepository::RecordError event={EventId} region={Region} error={Error}",
				eventId, region is not null && region.Length <= RegionMaxLength ? region : KeptRegion, lastError);
		}

		/// <summary>
		/// The highest schema version in <c>tbl_version</c>.
		/// </summary>
		public int GetDatabaseSchemaVersion()
		{
			// Max throws InvalidOperationException when tbl_version has no rows, since there is no
			// highest version to return.
			return Context.TblVersions
				.AsNoTracking()
				.Max (tbl_version => tbl_version.Version);
		}

		private static void ThrowIfInvalidRegion (string? region)
		{
			// Null is a normal value here, so only a present region is held to the column's width.
			if (region is not null)
				ThrowIfInvalidText (region, RegionMaxLength, nameof (region));
		}

		private static void ThrowIfInvalidText (string text, int maxLength, string parameterName)
		{
			// Null, empty and whitespace-only text are all rejected before the length test.
			ArgumentException.ThrowIfNullOrWhiteSpace (text, parameterName);

			// Note that the rejected text itself is placed in the exception message.
			if (text.Length > maxLength)
				throw new ArgumentException (
					$"'{text}' is longer than {maxLength} characters.", parameterName);
		}

		/// <summary>
		/// Zero rows updated means the event was never recorded. A caller bug, so it fails loudly rather
		/// than no-ops.
		/// </summary>
		private static void ThrowIfMissing (int updated, string eventId)
		{
			if (updated == 0)
				throw new InvalidOperationException ($"Stripe event {eventId} was never recorded.");
		}

		protected readonly ValdetorContext Context;

		/// <summary>
		/// The column's width.
		/// </summary>
		public const int EventIdMaxLength = 100;

		/// <summary>
		/// Enforced on eventType by TryRecordAsync.
		/// </summary>
		public const int EventTypeMaxLength = 100;

		/// <summary>
		/// Matches the column's width.
		/// </summary>
		public const int RegionMaxLength = 40;

		/// <summary>
		/// The stored length after shortening, counting the trailing "...".
		/// </summary>
		public const int LastErrorMaxLength = 2000;

		/// <summary>
		/// The database schema version this build assumes.
		/// </summary>
		public const int SchemaVersion = 420;

		/// <summary>
		/// The "keep the current home region" sentinel (see <see cref="RecordErrorAsync"/>).
		/// </summary>
		private const string KeptRegion = "(kept)";
	}

	/// <param name="Event">The recorded event — Stripe's id as the row's key.</param>
	/// <param name="Recorded">
	/// True when this call inserted the row; false when the event was seen before (a redelivery, or the
	/// losing copy of a race). Only a recording caller may act on the payload.
	/// </param>
	public sealed record SignupStripeEventRecord (TblSignupStripeEvent Event, bool Recorded);
}
