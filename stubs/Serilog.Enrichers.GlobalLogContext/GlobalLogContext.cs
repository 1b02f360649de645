// A stand-in for the Serilog.Enrichers.GlobalLogContext package, which no registry serves.
// Only the members this project calls: properties pushed here are added to every log event of
// every thread (unlike Serilog's LogContext, which follows one async flow) until disposed.
using System;
using System.Collections.Immutable;
using System.Threading;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Context
{
	public static class GlobalLogContext
	{
		private static ImmutableDictionary<string, (object Value, bool Destructure)> properties =
			ImmutableDictionary<string, (object, bool)>.Empty;

		private static readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

		internal static ImmutableDictionary<string, (object Value, bool Destructure)> Properties => Volatile.Read(ref properties);

		/// <summary>
		/// Adds (or replaces) a property on all later events; disposing the result puts back what
		/// the property held before.
		/// </summary>
		public static IDisposable PushProperty(string name, object value, bool destructureObjects = false)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			ImmutableDictionary<string, (object, bool)> before;
			ImmutableDictionary<string, (object, bool)> after;
			do
			{
				before = Properties;
				after = before.SetItem(name, (value, destructureObjects));
			}
			while (Interlocked.CompareExchange(ref properties, after, before) != before);

			var hadBefore = before.TryGetValue(name, out var previous);
			return new Restore(() =>
			{
				ImmutableDictionary<string, (object, bool)> current;
				ImmutableDictionary<string, (object, bool)> restored;
				do
				{
					current = Properties;
					restored = hadBefore ? current.SetItem(name, previous) : current.Remove(name);
				}
				while (Interlocked.CompareExchange(ref properties, restored, current) != current);
			});
		}

		/// <summary>
		/// Holds the global context for the caller alone until disposed, so a group of pushes and
		/// the events logged with them are not mixed with another thread's.
		/// </summary>
		public static IDisposable Lock()
		{
			gate.Wait();
			return new Restore(() => gate.Release());
		}

		private sealed class Restore : IDisposable
		{
			private Action action;

			public Restore(Action action)
			{
				this.action = action;
			}

			public void Dispose()
			{
				Interlocked.Exchange(ref action, null)?.Invoke();
			}
		}
	}

	internal sealed class GlobalLogContextEnricher : ILogEventEnricher
	{
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
		{
			foreach (var property in GlobalLogContext.Properties)
			{
				logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(property.Key, property.Value.Value, property.Value.Destructure));
			}
		}
	}
}

namespace Serilog
{
	using Serilog.Configuration;
	using Serilog.Context;

	public static class GlobalLogContextLoggerConfigurationExtensions
	{
		/// <summary>Adds the properties of GlobalLogContext to every event.</summary>
		public static LoggerConfiguration FromGlobalLogContext(this LoggerEnrichmentConfiguration enrich)
		{
			if (enrich == null)
			{
				throw new ArgumentNullException(nameof(enrich));
			}

			return enrich.With(new GlobalLogContextEnricher());
		}
	}
}
