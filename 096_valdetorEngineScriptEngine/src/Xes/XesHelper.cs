using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.IO.Xes
{
    /// <summary>
    /// Reads an XES event log (IEEE 1849, plain or gzip-compressed) into a SuperLog. LoadFile reads
    /// the traces and events with their typed attributes; trace attributes become case columns
    /// named "case:" + key, event attributes event columns. AutoDetectColumns picks the special
    /// columns from the standard XES keys, which callers may change before ConvertLogDataToSuperLog.
    /// </summary>
    public class XesHelper
    {
        private const string CasePrefix = "case:";

        private readonly List<(Dictionary<string, object> Case, List<Dictionary<string, object>> Events)> _traces = new();
        private readonly Dictionary<string, TypeEnum> _caseColumns = new();
        private readonly Dictionary<string, TypeEnum> _eventColumns = new();

        public string CaseIdColumnName { get; set; }
        public string ActivityColumnName { get; set; }
        public string TimestampColumnName { get; set; }
        public string StartTimeColumnName { get; set; }
        public string ResourceColumnName { get; set; }
        public string ExpectedOrderColumnName { get; set; }

        /// <summary>
        /// Reads the file; a file starting with the gzip signature is decompressed first.
        /// </summary>
        public void LoadFile(string filename)
        {
            _traces.Clear();
            _caseColumns.Clear();
            _eventColumns.Clear();

            XDocument document;
            using (var file = File.OpenRead(filename))
            {
                var isGzip = file.ReadByte() == 0x1f && file.ReadByte() == 0x8b;
                file.Position = 0;
                using Stream stream = isGzip ? new GZipStream(file, CompressionMode.Decompress) : file;
                document = XDocument.Load(stream);
            }

            var root = document.Root ?? throw new InvalidDataException($"{filename} holds no XES log.");
            foreach (var trace in root.Elements().Where(e => e.Name.LocalName == "trace"))
            {
                var caseValues = ReadAttributes(trace, CasePrefix, _caseColumns);
                var events = trace.Elements()
                    .Where(e => e.Name.LocalName == "event")
                    .Select(e => ReadAttributes(e, string.Empty, _eventColumns))
                    .ToList();
                _traces.Add((caseValues, events));
            }
        }

        /// <summary>
        /// Takes the standard keys: case:concept:name, concept:name, time:timestamp, org:resource
        /// and start_timestamp; a key the log lacks leaves that name null.
        /// </summary>
        public void AutoDetectColumns()
        {
            CaseIdColumnName = _caseColumns.ContainsKey(CasePrefix + "concept:name") ? CasePrefix + "concept:name" : null;
            ActivityColumnName = _eventColumns.ContainsKey("concept:name") ? "concept:name" : null;
            TimestampColumnName = IsDate("time:timestamp") ? "time:timestamp" : null;
            ResourceColumnName = _eventColumns.ContainsKey("org:resource") ? "org:resource" : null;
            StartTimeColumnName = IsDate("start_timestamp") ? "start_timestamp" : null;
            ExpectedOrderColumnName = null;
        }

        public SuperLog LoadAndConvert(string filename)
        {
            LoadFile(filename);
            AutoDetectColumns();
            return ConvertLogDataToSuperLog();
        }

        /// <summary>
        /// Builds the log from the loaded traces. Events without an activity or a time are left
        /// out, as are traces left with no event.
        /// </summary>
        public SuperLog ConvertLogDataToSuperLog()
        {
            if (string.IsNullOrEmpty(CaseIdColumnName) || string.IsNullOrEmpty(ActivityColumnName) || string.IsNullOrEmpty(TimestampColumnName))
                throw new InvalidOperationException("The case id, activity and timestamp columns must be set before converting an XES log.");

            var traces = _traces
                .Select(t => (t.Case, Events: t.Events.Where(e => e.ContainsKey(ActivityColumnName) && e.GetValueOrDefault(TimestampColumnName) is DateTime).ToList()))
                .Where(t => t.Events.Count > 0 && t.Case.ContainsKey(CaseIdColumnName))
                .ToList();

            var log = new SuperLog();
            foreach (var column in _caseColumns)
                log.CaseTable.AddColumn(column.Key, column.Value);
            log.CaseTable.FinishTableSetup(traces.Count);
            foreach (var column in _eventColumns)
                log.EventTable.AddColumn(column.Key, column.Value);
            log.EventTable.FinishTableSetup(traces.Sum(t => t.Events.Count));
            log.SetSpecialColumnNames(CaseIdColumnName, TimestampColumnName, ActivityColumnName,
                ResourceColumnName, StartTimeColumnName, ExpectedOrderColumnName);

            foreach (var (caseValues, events) in traces)
            {
                var caseRow = log.GetNextCase();
                foreach (var value in caseValues)
                    caseRow.SetValue(value.Key, Convert(value.Value, _caseColumns[value.Key]));
                foreach (var eventValues in events)
                {
                    var eventRow = log.GetNextEventRowForACase(caseRow);
                    foreach (var value in eventValues)
                        eventRow.SetValue(value.Key, Convert(value.Value, _eventColumns[value.Key]));
                }
            }

            log.FinishTables();
            return log;
        }

        private bool IsDate(string key) => _eventColumns.TryGetValue(key, out var type) && type == TypeEnum.DateTime;

        /// <summary>
        /// A column whose values came in more than one type is kept as text.
        /// </summary>
        private static dynamic Convert(object value, TypeEnum columnType)
        {
            if (columnType == TypeEnum.String)
                return value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            return value;
        }

        private static Dictionary<string, object> ReadAttributes(XElement element, string prefix, Dictionary<string, TypeEnum> columns)
        {
            var values = new Dictionary<string, object>();
            foreach (var attribute in element.Elements())
            {
                var key = (string)attribute.Attribute("key");
                var text = (string)attribute.Attribute("value");
                if (key == null || text == null)
                    continue;

                (object value, TypeEnum type) = attribute.Name.LocalName switch
                {
                    "date" => ((object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).UtcDateTime, TypeEnum.DateTime),
                    "int" => (long.Parse(text, CultureInfo.InvariantCulture), TypeEnum.Int64),
                    "float" => (double.Parse(text, CultureInfo.InvariantCulture), TypeEnum.Double),
                    "boolean" => (bool.Parse(text), TypeEnum.Boolean),
                    "string" or "id" => (text, TypeEnum.String),
                    _ => (null, TypeEnum.Unknown)
                };
                if (value == null)
                    continue;

                var name = prefix + key;
                if (!columns.TryGetValue(name, out var known))
                    columns[name] = type;
                else if (known != type)
                    columns[name] = TypeEnum.String;
                values[name] = value;
            }
            return values;
        }
    }
}
