// A stand-in for the package Serilog.Enrichers.GlobalLogContext, which no registry serves:
// properties pushed here are added to every log event of the process (Enrich.FromGlobalLogContext),
// until a later push of the same name replaces them or the returned handle is disposed.
using System;
using System.Collections.Generic;
using System.Threading;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Context
{
    public static class GlobalLogContext
    {
        private static readonly object sync = new object();
        private static readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();

        /// <summary>Holds the context for the caller until the handle is disposed.</summary>
        public static IDisposable Lock()
        {
            Monitor.Enter(sync);
            return new Handle(() => Monitor.Exit(sync));
        }

        /// <summary>Adds the property to every later log event; disposing the handle removes it.</summary>
        public static IDisposable PushProperty(string name, object value)
        {
            var entry = new KeyValuePair<string, object>(name, value);
            lock (sync)
            {
                // A later push of a name replaces the earlier one, so repeated pushes don't pile up.
                properties.RemoveAll(p => p.Key == name);
                properties.Add(entry);
            }
            return new Handle(() => { lock (sync) { properties.Remove(entry); } });
        }

        internal static void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
        {
            lock (sync)
            {
                foreach (var p in properties)
                    logEvent.AddOrUpdateProperty(factory.CreateProperty(p.Key, p.Value, true));
            }
        }

        private sealed class Handle : IDisposable
        {
            private Action onDispose;
            public Handle(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { Interlocked.Exchange(ref onDispose, null)?.Invoke(); }
        }
    }
}

namespace Serilog
{
    using Serilog.Configuration;
    using Serilog.Context;

    public static class GlobalLogContextLoggerConfigurationExtensions
    {
        public static LoggerConfiguration FromGlobalLogContext(this LoggerEnrichmentConfiguration enrich)
        {
            return enrich.With(new GlobalLogContextEnricher());
        }

        private sealed class GlobalLogContextEnricher : ILogEventEnricher
        {
            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
            {
                GlobalLogContext.Enrich(logEvent, propertyFactory);
            }
        }
    }
}
