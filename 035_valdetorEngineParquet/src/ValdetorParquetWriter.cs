using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.EnrichmentAPI;
using valdetor.IO.Binary;

namespace valdetor.Engine.Parquet
{
    /// <summary>
    /// Converts a SuperLog into a single-row-group Parquet file with canonical columns, passthrough
    /// columns, descriptive metadata and a payload hash. The file can optionally be written inside
    /// an envelope.
    /// </summary>
    public sealed class ValdetorParquetWriter
    {
        /// <summary>
        /// Column-name and CSV-format mapping used when building a SuperLog from a CSV file.
        /// </summary>
        public sealed class CsvColumnMapping
        {
            required public string CaseIdColumn { get; init; }
            required public string ActivityColumn { get; init; }
            required public string TimestampColumn { get; init; }
            public string? ResourceColumn { get; init; }
            public string? StartTimeColumn { get; init; }
            public string? ExpectedOrderColumn { get; init; }
            public bool UseDateOnlySorting { get; init; }
            public string Delimiter { get; init; } = ",";
            public string CultureName { get; init; } = "en-US";
        }

        /// <summary>
        /// Load a SuperLog from a mzz-format file and write it as a .parquet file.
        /// </summary>
        public static async Task WriteFromMzzAsync(string mzzPath, string parquetPath)
        {
            // The cast throws InvalidCastException if the file holds something other than a
            // SuperLog.
            var superLog = (valdetor.Engine.Model.Super.SuperLog)BinaryHelper.LoadFromCompressedFile(mzzPath);
            await WriteAsync(superLog, parquetPath);
        }

        /// <summary>
        /// Load a SuperLog from an .mzz path and write it with optional per-case enrichment.
        /// </summary>
        public static async Task WriteFromMzzAsync(string mzzPath, string parquetPath, ValdetorEnrichment? enrichment)
        {
            var superLog = (valdetor.Engine.Model.Super.SuperLog)BinaryHelper.LoadFromCompressedFile(mzzPath);
            await WriteAsync(superLog, parquetPath, enrichment);
        }

        /// <summary>
        /// Build a SuperLog from a vanilla CSV (one row per event, customer chooses
        /// case-id / activity / timestamp columns and given-name conventions) and write
        /// it as a .parquet file. Use this when the input is "normal" data the analyst
        /// has, rather than already in valdetor's .mzz form.
        /// </summary>
        /// <param name="csvPath">Local path to the input CSV.</param>
        /// <param name="mzzPath">Local path to write the intermediate .mzz (no encryption).</param>
        /// <param name="parquetPath">Local path to write the final .parquet file.</param>
        /// <param name="mapping">Column-name and CSV-format mapping.</param>
        public static async Task WriteFromCsvAsync(string csvPath, string mzzPath, string parquetPath, CsvColumnMapping mapping)
        {
            System.ArgumentNullException.ThrowIfNull(csvPath);
            System.ArgumentNullException.ThrowIfNull(mzzPath);
            System.ArgumentNullException.ThrowIfNull(parquetPath);
            System.ArgumentNullException.ThrowIfNull(mapping);

            var csvHelper = new CsvHelper();
            // Throws CultureNotFoundException for an unknown culture name before the file is
            // opened.
            var culture = System.Globalization.CultureInfo.GetCultureInfo(mapping.CultureName);
            await using var stream = System.IO.File.OpenRead(csvPath);
            var result = csvHelper.ConvertStreamToLog(
                stream,
                System.Text.Encoding.UTF8,
                mapping.Delimiter,
                culture,
                mapping.CaseIdColumn,
                mapping.ActivityColumn,
                mapping.TimestampColumn,
                mapping.ResourceColumn,
                mapping.StartTimeColumn,
                mapping.ExpectedOrderColumn,
                mapping.UseDateOnlySorting);

            if (result.HasError || result.Log == null)
            {
                throw new System.InvalidOperationException($"Failed to build SuperLog from CSV '{csvPath}': {result.ErrorMessage}");
            }

            var superLog = result.Log;
            // The intermediate .mzz is written before the Parquet; if the Parquet write fails, the
            // .mzz is still left on disk.
            BinaryHelper.SaveToCompressedFile(superLog, mzzPath);
            await WriteAsync(superLog, parquetPath);
        }

        /// <summary>
        /// Write a SuperLog to a .parquet file without per-case enrichment.
        /// The emitted Parquet file can be read back into a SuperLog via <see cref="ValdetorParquetReader"/>.
        /// </summary>
        public static async Task WriteAsync(valdetor.Engine.Model.Super.SuperLog log, string parquetPath)
        {
            await WriteAsync(log, parquetPath, null);
        }

        /// <summary>
        /// Write a SuperLog plus optional per-case enrichment to a .parquet file. Events are sorted
        /// into {case_id ASC, timestamp ASC, expected_order ASC} canonical order before writing.
        /// </summary>
        public static async Task WriteAsync(valdetor.Engine.Model.Super.SuperLog log, string parquetPath, ValdetorEnrichment? enrichment)
        {
            System.ArgumentNullException.ThrowIfNull(log);
            System.ArgumentNullException.ThrowIfNull(parquetPath);

            // File.Create truncates an existing file, so a failure part-way leaves a partial
            // Parquet at parquetPath.
            await using var stream = System.IO.File.Create(parquetPath);
            await WriteToStreamAsync(log, stream, enrichment);
        }

        /// <summary>
        /// Writes an envelope-wrapped valdetor Parquet file. The output file on disk is NOT
        /// a valid standard .parquet file; unwrapping it produces a standard .parquet file.
        /// </summary>
        public static Task WriteEncryptedAsync(valdetor.Engine.Model.Super.SuperLog log, string parquetPath, byte[] key)
        {
            return WriteEncryptedAsync(log, parquetPath, key, null);
        }

        /// <summary>
        /// Writes an envelope-wrapped valdetor Parquet file with optional per-case enrichment.
        /// Enrichment is serialized into the inner Parquet's metadata block before the payload is
        /// wrapped, so the envelope covers it along with the rest of the file.
        /// </summary>
        public static async Task WriteEncryptedAsync(valdetor.Engine.Model.Super.SuperLog log, string parquetPath, byte[] key, ValdetorEnrichment? enrichment)
        {
            System.ArgumentNullException.ThrowIfNull(parquetPath);

            // As above, an existing file is truncated first, and a failure leaves a partial
            // envelope file.
            await using var output = System.IO.File.Create(parquetPath);
            await WriteEncryptedAsync(log, output, key, enrichment);
        }

        /// <summary>
        /// Serialize a SuperLog to envelope-wrapped valdetor Parquet bytes and write them to an arbitrary stream.
        /// Writes to a temporary inner Parquet buffer, then wraps the inner bytes with the envelope.
        /// </summary>
        public static async Task WriteEncryptedAsync(valdetor.Engine.Model.Super.SuperLog log, Stream output, byte[] key, ValdetorEnrichment? enrichment)
        {
            System.ArgumentNullException.ThrowIfNull(log);
            System.ArgumentNullException.ThrowIfNull(output);
            System.ArgumentNullException.ThrowIfNull(key);

            // The whole plaintext Parquet is buffered in memory and copied again by ToArray before
            // wrapping, so memory use is about twice the file size.
            using var plaintextBuffer = new MemoryStream();
            await WriteToStreamAsync(log, plaintextBuffer, enrichment);
            // The envelope is written only after the inner Parquet is fully written, so if
            // serialization fails nothing reaches the output stream.
            ValdetorParquetEnvelope.Wrap(plaintextBuffer.ToArray(), key, output);
        }

        private static async Task WriteToStreamAsync(valdetor.Engine.Model.Super.SuperLog log, Stream output, ValdetorEnrichment? enrichment)
        {
            // Order matters: rows must be sorted before the schema and hash are built, because
            // GetColumnArray and the hash both read through SortedOrder, and the hash has to match
            // the written column order.
            var plan = BuildPlan(log);
            var rows = MaterializeEventRows(log, plan);
            SortRows(rows);
            var (schema, fieldOrder) = BuildSchema(plan, rows);
            // The hash is computed before writing so it can be stored in the file's custom
            // metadata, which must be set before any row group is created.
            var payloadSha256 = ComputePayloadSha256(rows, fieldOrder);

            await using var writer = await global::Parquet.ParquetWriter.CreateAsync(schema, output);
            // CustomMetadata is assigned before CreateRowGroup so it is included in the footer
            // written when the writer is disposed.
            writer.CustomMetadata = BuildCustomMetadata(plan, log, enrichment, rows, payloadSha256);

            // All rows go into a single row group; the whole log is held in memory, so very large
            // logs need memory proportional to events times columns.
            using var rowGroup = writer.CreateRowGroup();

            foreach (var field in fieldOrder)
            {
                // Each call allocates a fresh permuted copy of the column, so peak memory per
                // column is roughly double its materialized size.
                var arr = rows.GetColumnArray(field.Name);

                // Required columns (case_id, activity, timestamp) are written with non-nullable schema
                // types. Ensure the arrays are string[] / DateTime[] (not nullable) so the typed
                // DataField matches.
                if (field.Name == "case_id" || field.Name == "activity")
                {
                    // The cast assumes the column was materialized as string?[] and timestamp as
                    // DateTime?[]; changing those element types in MaterializeEventRows would make
                    // these casts throw.
                    arr = ToNonNullStringArray(field.Name, (string[])arr);
                }
                else if (field.Name == "timestamp")
                {
                    arr = ToNonNullDateTimeArray(field.Name, (DateTime?[])arr);
                }

                // The array element type must match the DataField's generic type exactly (for
                // example int?[] for DataField<int?>), otherwise the library rejects the column.
                await ParquetColumnIO.WriteColumnAsync(rowGroup, field, arr);
            }
        }

        /// <summary>
        /// Throws on the first null, reporting its position in sorted output order rather than in
        /// source order.
        /// </summary>
        private static string[] ToNonNullStringArray(string columnName, string?[] source)
        {
            var result = new string[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == null)
                {
                    throw new System.InvalidOperationException($"Required column '{columnName}' contains a null at row {i}; required columns must not have nulls.");
                }
                result[i] = source[i]!;
            }
            return result;
        }

        /// <summary>
        /// Same null rule as the string version, applied to required DateTime columns.
        /// </summary>
        private static DateTime[] ToNonNullDateTimeArray(string columnName, DateTime?[] source)
        {
            var result = new DateTime[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                if (!source[i].HasValue)
                {
                    throw new System.InvalidOperationException($"Required column '{columnName}' contains a null at row {i}; required columns must not have nulls.");
                }
                result[i] = source[i]!.Value;
            }
            return result;
        }

        // Captured once per Write call. Records which source-table columns map to which valdetor
        // columns (case_id, activity, timestamp, etc.) and which columns need to be passed through
        // (anything not in the reserved set). Also stores the SuperLog's timezone info so timestamps
        // can be normalized to UTC at write time.
        private sealed class ExportPlan
        {
            required public string CaseIdSourceColumn { get; init; }
            required public string ActivitySourceColumn { get; init; }
            required public string TimestampSourceColumn { get; init; }
            public string? ExpectedOrderSourceColumn { get; init; }
            public string? ResourceSourceColumn { get; init; }
            public string? StartTimestampSourceColumn { get; init; }
            required public List<PassthroughColumn> PassthroughEventColumns { get; init; }
            required public List<PassthroughColumn> PassthroughCaseColumns { get; init; }
            /// <summary>Mapping from original column name to renamed output name for columns that
            /// shared a name with a valdetor reserved column or another passthrough. Empty when
            /// no collisions.
            /// </summary>
            required public IReadOnlyDictionary<string, string> PassthroughRenames { get; init; }
            public bool IsLocalTime { get; init; }
            public string? TimeZoneName { get; init; }
        }

        // sourceName is the column name in the input SuperLog (needed to look up event row values).
        // outputName is the name written to Parquet + recorded in column metadata. For most
        // columns these are identical; when an original column shared a name with a valdetor
        // reserved column (case_id, activity, timestamp, etc.), outputName carries a renamed
        // suffix.
        private sealed record PassthroughColumn(SuperColumn Source, string OutputName)
        {
            public string SourceName => Source.GetColumnName();
            public TypeEnum DataType => Source.DataType;
        }

        /// <summary>
        /// Throws when the case id, activity or timestamp source name is missing; the optional
        /// roles are left null when unset.
        /// </summary>
        private static ExportPlan BuildPlan(valdetor.Engine.Model.Super.SuperLog log)
        {
            var caseIdSource = log.CaseTable.CaseIdColumnName;
            if (string.IsNullOrEmpty(caseIdSource))
            {
                throw new System.InvalidOperationException("SuperLog.CaseTable.CaseIdColumnName is not set; cannot determine which column carries the case id.");
            }

            var activitySource = log.EventTable.ActivityColumnName;
            if (string.IsNullOrEmpty(activitySource))
            {
                throw new System.InvalidOperationException("SuperLog.EventTable.ActivityColumnName is not set; cannot determine which column carries the activity.");
            }

            var timestampSource = log.EventTable.TimeColumnName;
            if (string.IsNullOrEmpty(timestampSource))
            {
                throw new System.InvalidOperationException("SuperLog.EventTable.TimeColumnName is not set; cannot determine which column carries the timestamp.");
            }

            var expectedOrderSource = log.EventTable.ExpectedOrderColumnName;
            var resourceSource = log.EventTable.ResourceColumnName;
            var startTimestampSource = log.EventTable.StartTimeColumnName;

            // Ordinal set: source names differing only in case are treated as distinct columns.
            // InternalCaseId and InternalEventIndex are always excluded from passthrough.
            var reservedEventSources = new HashSet<string>(StringComparer.Ordinal)
            {
                activitySource,
                timestampSource,
                "InternalCaseId",
                "InternalEventIndex",
            };
            if (!string.IsNullOrEmpty(expectedOrderSource)) { reservedEventSources.Add(expectedOrderSource); }
            if (!string.IsNullOrEmpty(resourceSource))      { reservedEventSources.Add(resourceSource); }
            if (!string.IsNullOrEmpty(startTimestampSource)) { reservedEventSources.Add(startTimestampSource); }

            var candidateEventPassthrough = new List<SuperColumn>();
            foreach (var column in log.EventTable.ColumnList)
            {
                if (!column.IsCalculated && column.ColumnName != null && !reservedEventSources.Contains(column.ColumnName))
                {
                    candidateEventPassthrough.Add(column);
                }
            }

            // Case passthrough skips the reserved names, the case id column and any column
            // already taken by event-side passthrough.
            var candidateCasePassthrough = new List<SuperColumn>();
            // Seeded with the event reservations plus every event passthrough name, so a column
            // present in both tables is exported once, from the event side.
            var reservedCaseSources = new HashSet<string>(reservedEventSources, StringComparer.Ordinal);
            foreach (var column in candidateEventPassthrough)
            {
                if (column.ColumnName != null) { reservedCaseSources.Add(column.ColumnName); }
            }
            // The case id is written as the reserved case_id column, so its source column must not
            // also appear as a passthrough.
            reservedCaseSources.Add(caseIdSource);
            foreach (var column in log.CaseTable.ColumnList)
            {
                if (!column.IsCalculated && column.ColumnName != null && !reservedCaseSources.Contains(column.ColumnName))
                {
                    candidateCasePassthrough.Add(column);
                }
            }

            // Resolve passthrough output names: any source column whose name collides with a
            // reserved valdetor output name (case_id, activity, timestamp, etc.) is renamed in
            // the output so it doesn't shadow the canonical field; the renames are recorded.
            var reservedOutputNames = new HashSet<string>(StringComparer.Ordinal)
            {
                "case_id", "activity", "timestamp",
                "expected_order", "resource", "start_timestamp",
            };
            var renames = new Dictionary<string, string>(StringComparer.Ordinal);
            // Case columns are resolved before event columns, so on a collision between them the
            // case column keeps the plain name and the event column gets the suffix. This order
            // must stay aligned with the schema order, where case columns also come first.
            var casePassthrough = ResolvePassthroughOutputNames(candidateCasePassthrough, reservedOutputNames, renames);
            var eventPassthrough = ResolvePassthroughOutputNames(candidateEventPassthrough, reservedOutputNames, renames);

            return new ExportPlan
            {
                CaseIdSourceColumn = caseIdSource,
                ActivitySourceColumn = activitySource,
                TimestampSourceColumn = timestampSource,
                ExpectedOrderSourceColumn = expectedOrderSource,
                ResourceSourceColumn = resourceSource,
                StartTimestampSourceColumn = startTimestampSource,
                PassthroughEventColumns = eventPassthrough,
                PassthroughCaseColumns = casePassthrough,
                PassthroughRenames = renames,
                IsLocalTime = log.IsLocalTime,
                TimeZoneName = log.TimeZoneName,
            };
        }

        private static List<PassthroughColumn> ResolvePassthroughOutputNames(
            List<SuperColumn> columns,
            HashSet<string> takenOutputNames,
            Dictionary<string, string> renames)
        {
            var result = new List<PassthroughColumn>(columns.Count);
            foreach (var column in columns)
            {
                var sourceName = column.GetColumnName();
                var outputName = sourceName;
                // The first collision gets suffix 2, and the suffix keeps increasing until the
                // name is free. For example, a source column named activity becomes activity_2, or
                // activity_3 if activity_2 is already taken.
                if (takenOutputNames.Contains(outputName))
                {
                    var suffix = 2;
                    do
                    {
                        outputName = $"{sourceName}_{suffix}";
                        suffix++;
                    } while (takenOutputNames.Contains(outputName));
                    // Keyed by source name only; if a case and an event column with the same
                    // source name were both renamed, the later entry would overwrite the earlier
                    // one.
                    renames[sourceName] = outputName;
                }
                // Added even when not renamed, so later columns in either table collide against
                // every name already emitted.
                takenOutputNames.Add(outputName);
                result.Add(new PassthroughColumn(column, outputName));
            }
            return result;
        }

        // Flat, materialized view of all event rows across all cases. SortedOrder, when set,
        // maps output row positions to materialized row indexes.
        private sealed class EventRowSet
        {
            public int RowCount { get; init; }
            public int CaseCount { get; init; }
            required public Dictionary<string, Array> Columns { get; init; }
            public int[]? SortedOrder { get; set; }

            /// <summary>
            /// When SortedOrder is set, returns a new array in sorted order using reflection-based
            /// Get/SetValue, which boxes every element; this is O(rows) per call and is called once
            /// for the hash and once for the write.
            /// </summary>
            public Array GetColumnArray(string columnName)
            {
                var source = Columns[columnName];
                if (SortedOrder == null) { return source; }
                var elementType = source.GetType().GetElementType()!;
                var sorted = Array.CreateInstance(elementType, RowCount);
                for (int i = 0; i < RowCount; i++)
                {
                    sorted.SetValue(source.GetValue(SortedOrder[i]), i);
                }
                return sorted;
            }
        }

        private static EventRowSet MaterializeEventRows(valdetor.Engine.Model.Super.SuperLog log, ExportPlan plan)
        {
            int totalEvents = 0;
            int totalCases = 0;
            // A first pass counts cases and events so that every column array can be allocated at
            // its exact final size; the second pass must enumerate the same rows in the same
            // order.
            foreach (var caseRow in log.CaseView.Rows)
            {
                totalCases++;
                totalEvents += caseRow.Events.Length;
            }

            var caseIds = new string?[totalEvents];
            var activities = new string?[totalEvents];
            var timestamps = new DateTime?[totalEvents];

            bool hasExpectedOrder = !string.IsNullOrEmpty(plan.ExpectedOrderSourceColumn);
            bool hasResource = !string.IsNullOrEmpty(plan.ResourceSourceColumn);
            bool hasStartTimestamp = !string.IsNullOrEmpty(plan.StartTimestampSourceColumn);

            long?[]? expectedOrders = hasExpectedOrder ? new long?[totalEvents] : null;
            string?[]? resources = hasResource ? new string?[totalEvents] : null;
            DateTime?[]? startTimestamps = hasStartTimestamp ? new DateTime?[totalEvents] : null;

            // Pre-allocate passthrough arrays sized to the full event count so the per-row
            // loop can write directly without growing collections.
            var passthroughEventArrays = new Dictionary<string, Array>(StringComparer.Ordinal);
            foreach (var passthrough in plan.PassthroughEventColumns)
            {
                passthroughEventArrays[passthrough.OutputName] = CreateTypedArray(passthrough.DataType, totalEvents);
            }
            var passthroughCaseArrays = new Dictionary<string, Array>(StringComparer.Ordinal);
            foreach (var passthrough in plan.PassthroughCaseColumns)
            {
                // Case columns are sized per event, not per case, because each event row repeats
                // its case's values.
                passthroughCaseArrays[passthrough.OutputName] = CreateTypedArray(passthrough.DataType, totalEvents);
            }

            TimeZoneInfo? localTz = null;
            if (plan.IsLocalTime && !string.IsNullOrEmpty(plan.TimeZoneName))
            {
                // An unknown time zone id fails the export rather than treating local timestamps
                // as already UTC.
                try { localTz = TimeZoneInfo.FindSystemTimeZoneById(plan.TimeZoneName); }
                catch (TimeZoneNotFoundException ex) { throw new System.InvalidOperationException($"Time zone '{plan.TimeZoneName}' of the SuperLog is not known on this host; cannot convert local timestamps to UTC.", ex); }
            }

            int row = 0;
            foreach (var caseRow in log.CaseView.Rows)
            {
                var caseIdString = caseRow.CaseIdString;

                foreach (var evt in caseRow.Events)
                {
                    // Every event in the case gets the same case id string; a null CaseIdString
                    // makes the write fail later as a required-column null.
                    caseIds[row] = caseIdString;

                    var actValue = evt.GetValue(plan.ActivitySourceColumn);
                    activities[row] = actValue?.ToString();

                    var tsValue = evt.GetValue(plan.TimestampSourceColumn);
                    // A value that is not a DateTime, such as a string, becomes null here and
                    // later fails the required timestamp check.
                    timestamps[row] = NormalizeToUtc(tsValue as DateTime?, localTz);

                    if (hasExpectedOrder)
                    {
                        var orderValue = evt.GetValue(plan.ExpectedOrderSourceColumn!);
                        // Doubles and floats are truncated toward zero, so 2.9 becomes 2; other
                        // types go through Convert.ToInt64, which can throw on non-numeric text or
                        // on overflow.
                        expectedOrders![row] = orderValue == null ? (long?)null : ToInt64Safe(orderValue);
                    }

                    if (hasResource)
                    {
                        var resValue = evt.GetValue(plan.ResourceSourceColumn!);
                        resources![row] = resValue?.ToString();
                    }

                    if (hasStartTimestamp)
                    {
                        var startValue = evt.GetValue(plan.StartTimestampSourceColumn!);
                        startTimestamps![row] = NormalizeToUtc(startValue as DateTime?, localTz);
                    }

                    foreach (var passthrough in plan.PassthroughEventColumns)
                    {
                        var value = evt.GetValue(passthrough.SourceName);
                        SetTypedArrayValue(passthroughEventArrays[passthrough.OutputName], passthrough.DataType, row, value);
                    }

                    foreach (var passthrough in plan.PassthroughCaseColumns)
                    {
                        // Case-level value lives on caseRow, not on evt.
                        var value = caseRow.GetValue(passthrough.SourceName);
                        SetTypedArrayValue(passthroughCaseArrays[passthrough.OutputName], passthrough.DataType, row, value);
                    }

                    row++;
                }
            }

            var columns = new Dictionary<string, Array>(StringComparer.Ordinal)
            {
                ["case_id"] = caseIds!,
                ["activity"] = activities!,
                ["timestamp"] = timestamps!,
            };
            if (hasExpectedOrder) columns["expected_order"] = expectedOrders!;
            if (hasResource) columns["resource"] = resources!;
            if (hasStartTimestamp) columns["start_timestamp"] = startTimestamps!;
            // Case arrays are added before event arrays; output names are unique by construction,
            // so no key is overwritten.
            foreach (var kv in passthroughCaseArrays) columns[kv.Key] = kv.Value;
            foreach (var kv in passthroughEventArrays) columns[kv.Key] = kv.Value;

            return new EventRowSet { RowCount = totalEvents, CaseCount = totalCases, Columns = columns };
        }

        private static DateTime? NormalizeToUtc(DateTime? dt, TimeZoneInfo? localTz)
        {
            if (!dt.HasValue) return null;
            if (localTz != null)
            {
                // Interpret the value as local-naive in the log's timezone, then convert to UTC.
                var naive = DateTime.SpecifyKind(dt.Value, DateTimeKind.Unspecified);
                // ConvertTimeToUtc throws ArgumentException for a wall-clock time that does not
                // exist in that zone, such as one inside a spring-forward gap; an ambiguous
                // fall-back time is resolved by the runtime's standard offset rule.
                return TimeZoneInfo.ConvertTimeToUtc(naive, localTz);
            }
            // Already UTC (or unknown kind). Mark as Utc.
            return DateTime.SpecifyKind(dt.Value, DateTimeKind.Utc);
        }

        private static long ToInt64Safe(object value) => value switch
        {
            int i => i,
            long l => l,
            short s => s,
            double d => (long)d,
            float f => (long)f,
            _ => Convert.ToInt64(value),
        };

        private static Array CreateTypedArray(TypeEnum type, int length) => type switch
        {
            TypeEnum.String => new string?[length],
            TypeEnum.Int32 => new int?[length],
            TypeEnum.Int64 => new long?[length],
            TypeEnum.Single => new float?[length],
            TypeEnum.Double => new double?[length],
            TypeEnum.Boolean => new bool?[length],
            TypeEnum.DateTime => new DateTime?[length],
            // Guid is serialized as text.
            TypeEnum.Guid => new string?[length],
            // TimeSpan is likewise serialized as text.
            TypeEnum.TimeSpan => new string?[length],
            _ => throw new System.NotSupportedException($"Unsupported column type: {type}"),
        };

        private static void SetTypedArrayValue(Array arr, TypeEnum type, int index, object? value)
        {
            switch (type)
            {
                case TypeEnum.String:
                    ((string?[])arr)[index] = value?.ToString();
                    break;
                case TypeEnum.Int32:
                    ((int?[])arr)[index] = value as int?;
                    break;
                case TypeEnum.Int64:
                    ((long?[])arr)[index] = value as long?;
                    break;
                case TypeEnum.Single:
                    ((float?[])arr)[index] = value as float?;
                    break;
                case TypeEnum.Double:
                    ((double?[])arr)[index] = value as double?;
                    break;
                case TypeEnum.Boolean:
                    ((bool?[])arr)[index] = value as bool?;
                    break;
                case TypeEnum.DateTime:
                    // Force UTC kind on passthrough date/time values.
                    {
                        var dt = value as DateTime?;
                        ((DateTime?[])arr)[index] = dt.HasValue
                            ? DateTime.SpecifyKind(dt.Value, DateTimeKind.Utc)
                            : (DateTime?)null;
                    }
                    break;
                case TypeEnum.Guid:
                    ((string?[])arr)[index] = value?.ToString();
                    break;
                case TypeEnum.TimeSpan:
                    // TimeSpan is written as text.
                    ((string?[])arr)[index] = value is System.TimeSpan ts ? ts.ToString() : null;
                    break;
                default:
                    throw new System.NotSupportedException($"Unsupported column type: {type}");
            }
        }

        private static void SortRows(EventRowSet rows)
        {
            int n = rows.RowCount;
            var order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;

            var caseIds = (string?[])rows.Columns["case_id"];
            var timestamps = (DateTime?[])rows.Columns["timestamp"];
            Array? expectedOrderCol = null;
            if (rows.Columns.TryGetValue("expected_order", out var eoArr))
            {
                expectedOrderCol = eoArr;
            }

            var expectedOrders = expectedOrderCol as long?[];
            bool hasExpectedOrder = expectedOrders != null;

            // Sorts an index permutation rather than the column arrays, so every column is
            // reordered consistently later through GetColumnArray. The final index tiebreak makes
            // the order deterministic even though Array.Sort is not stable, which keeps the
            // payload hash reproducible for equal keys.
            Array.Sort(order, (a, b) =>
            {
                // Ordinal comparison keeps case ordering culture-independent, so the same log
                // always produces the same row order and hash. A null case id sorts before any
                // non-null one.
                int cmp = string.Compare(caseIds[a], caseIds[b], StringComparison.Ordinal);
                if (cmp != 0) return cmp;
                // A null timestamp sorts as DateTime.MinValue, so it lands first within its case;
                // such rows later fail the required-column check at write time anyway.
                var ts_a = timestamps[a] ?? DateTime.MinValue;
                var ts_b = timestamps[b] ?? DateTime.MinValue;
                float eo_a = 0, eo_b = 0;
                if (hasExpectedOrder)
                {
                    // Expected order is narrowed to float to match the canonical comparer's
                    // signature; longs beyond about 16 million can lose precision and compare
                    // equal, in which case the row-index tiebreak decides. A missing value sorts
                    // as 0.
                    eo_a = expectedOrders![a].HasValue ? (float)expectedOrders[a]!.Value : 0f;
                    eo_b = expectedOrders[b].HasValue ? (float)expectedOrders[b]!.Value : 0f;
                }
                cmp = Engine.Model.Super.SuperEventRowComparer.CompareCanonical(ts_a, ts_b, eo_a, eo_b, hasExpectedOrder);
                if (cmp != 0) return cmp;
                // Stable tiebreaker by original row index.
                return a.CompareTo(b);
            });

            rows.SortedOrder = order;
        }

        private static (ParquetSchema schema, List<DataField> fieldOrder) BuildSchema(ExportPlan plan, EventRowSet rows)
        {
            var fieldOrder = new List<DataField>();

            // Reserved valdetor columns are always present.
            fieldOrder.Add(new DataField<string>("case_id"));
            fieldOrder.Add(new DataField<string>("activity"));
            fieldOrder.Add(new DataField<DateTime>("timestamp"));

            if (rows.Columns.ContainsKey("expected_order"))
                fieldOrder.Add(new DataField<long?>("expected_order"));
            if (rows.Columns.ContainsKey("resource"))
                fieldOrder.Add(new DataField<string>("resource"));
            if (rows.Columns.ContainsKey("start_timestamp"))
                fieldOrder.Add(new DataField<DateTime?>("start_timestamp"));

            // Passthrough case columns first, then event columns. Within each, in
            // source-table order.
            foreach (var passthrough in plan.PassthroughCaseColumns)
            {
                var field = MapColumnToField(passthrough.OutputName, passthrough.DataType);
                fieldOrder.Add(field);
            }
            foreach (var passthrough in plan.PassthroughEventColumns)
            {
                var field = MapColumnToField(passthrough.OutputName, passthrough.DataType);
                fieldOrder.Add(field);
            }

            var dataFields = fieldOrder.Cast<Field>().ToList();
            return (new ParquetSchema(dataFields), fieldOrder);
        }

        /// <summary>
        /// These nullable generic types must match the element types CreateTypedArray produces for
        /// the same TypeEnum.
        /// </summary>
        private static DataField MapColumnToField(string name, TypeEnum type) => type switch
        {
            TypeEnum.String => new DataField<string>(name),
            TypeEnum.Int32 => new DataField<int?>(name),
            TypeEnum.Int64 => new DataField<long?>(name),
            TypeEnum.Single => new DataField<float?>(name),
            TypeEnum.Double => new DataField<double?>(name),
            TypeEnum.Boolean => new DataField<bool?>(name),
            TypeEnum.DateTime => new DataField<DateTime?>(name),
            // Guid: serialized as text.
            TypeEnum.Guid => new DataField<string>(name),
            // TimeSpan: serialized as text. Same pattern.
            TypeEnum.TimeSpan => new DataField<string>(name),
            _ => throw new System.NotSupportedException($"Unsupported column type: {type}"),
        };

        /// <summary>
        /// Compute a deterministic SHA-256 over the canonical column-major view of the event
        /// rows, in sorted order and schema field order.
        /// </summary>
        private static string ComputePayloadSha256(EventRowSet rows, List<DataField> fieldOrder)
        {
            using var hasher = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

            // Unit Separator (U+001F) terminates the column name + opens the value stream.
            // Record Separator (U+001E) terminates each row. Group Separator (U+001D) terminates
            // each column.
            var unitSep = new byte[] { 0x1F };
            var recordSep = new byte[] { 0x1E };
            var groupSep = new byte[] { 0x1D };
            var nullMarker = new byte[] { 0x00 };
            var presentMarker = new byte[] { 0x01 };

            foreach (var field in fieldOrder)
            {
                // The output (possibly renamed) column name is hashed, so a rename alone changes
                // the digest even when the data is identical.
                hasher.AppendData(Encoding.UTF8.GetBytes(field.Name));
                hasher.AppendData(unitSep);

                var arr = rows.GetColumnArray(field.Name);
                for (int i = 0; i < rows.RowCount; i++)
                {
                    var value = arr.GetValue(i);
                    if (value == null)
                    {
                        hasher.AppendData(nullMarker);
                    }
                    else
                    {
                        hasher.AppendData(presentMarker);
                        AppendValueBytes(hasher, value);
                    }
                    hasher.AppendData(recordSep);
                }

                hasher.AppendData(groupSep);
            }

            var bytes = hasher.GetHashAndReset();
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        // Type-tagged serialization so the same raw bit pattern under two different
        // .NET types ((int)1 vs (long)1) doesn't collide.
        private static void AppendValueBytes(IncrementalHash hasher, object value)
        {
            switch (value)
            {
                case string s:
                    AppendTag(hasher, (byte)'s');
                    hasher.AppendData(Encoding.UTF8.GetBytes(s));
                    break;
                case bool b:
                    AppendTag(hasher, (byte)'b');
                    AppendTag(hasher, b ? (byte)1 : (byte)0);
                    break;
                case int i:
                    AppendTag(hasher, (byte)'i');
                    // BitConverter uses machine byte order, so the digest is reproducible only
                    // across hosts with the same endianness.
                    hasher.AppendData(BitConverter.GetBytes(i));
                    break;
                case long l:
                    AppendTag(hasher, (byte)'l');
                    hasher.AppendData(BitConverter.GetBytes(l));
                    break;
                case float f:
                    AppendTag(hasher, (byte)'f');
                    hasher.AppendData(BitConverter.GetBytes(f));
                    break;
                case double d:
                    AppendTag(hasher, (byte)'d');
                    hasher.AppendData(BitConverter.GetBytes(d));
                    break;
                case DateTime dt:
                    {
                        // Normalize to Utc kind so Unspecified-kind DateTimes hash identically
                        // to Utc-kind DateTimes with the same ticks.
                        var normalized = dt.Kind == DateTimeKind.Utc
                            ? dt
                            : DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                        AppendTag(hasher, (byte)'t');
                        hasher.AppendData(BitConverter.GetBytes(normalized.Ticks));
                        break;
                    }
                case Guid g:
                    AppendTag(hasher, (byte)'g');
                    hasher.AppendData(g.ToByteArray());
                    break;
                case TimeSpan ts:
                    AppendTag(hasher, (byte)'T');
                    hasher.AppendData(BitConverter.GetBytes(ts.Ticks));
                    break;
                default:
                    // Fallback for any unexpected type: invariant ToString.
                    var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                    AppendTag(hasher, (byte)'?');
                    hasher.AppendData(Encoding.UTF8.GetBytes(text));
                    break;
            }
        }

        private static void AppendTag(IncrementalHash hasher, byte tag)
        {
            hasher.AppendData(new byte[] { tag });
        }

        private static Dictionary<string, string> BuildCustomMetadata(
            ExportPlan plan,
            valdetor.Engine.Model.Super.SuperLog log,
            ValdetorEnrichment? enrichment,
            EventRowSet rows,
            string payloadSha256)
        {
            var custom = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["valdetor.schema_version"] = 1.ToString(CultureInfo.InvariantCulture),
                ["valdetor.case_id_column"] = "case_id",
                ["valdetor.activity_column"] = "activity",
                ["valdetor.timestamp_column"] = "timestamp",
                ["valdetor.created_by"] = BuildCreatedByString(),
                ["valdetor.events_pre_sorted"] = "true",
            };

            // The order here documents the actual sort: case id, then timestamp, then expected
            // order only when that column exists.
            var sortKeys = new List<string> { "case_id", "timestamp" };
            if (!string.IsNullOrEmpty(plan.ExpectedOrderSourceColumn))
            {
                sortKeys.Add("expected_order");
                custom["valdetor.expected_order_column"] = "expected_order";
            }
            custom["valdetor.sort_keys"] = JsonSerializer.Serialize(sortKeys);

            if (!string.IsNullOrEmpty(plan.ResourceSourceColumn))
                custom["valdetor.resource_column"] = "resource";
            if (!string.IsNullOrEmpty(plan.StartTimestampSourceColumn))
                custom["valdetor.start_timestamp_column"] = "start_timestamp";

            // Build case_columns from passthrough case columns in original order.
            if (plan.PassthroughCaseColumns.Count > 0)
            {
                var caseColumnNames = new List<string>();
                foreach (var passthrough in plan.PassthroughCaseColumns)
                {
                    caseColumnNames.Add(passthrough.OutputName);
                }
                custom["valdetor.case_columns"] = JsonSerializer.Serialize(caseColumnNames);
            }

            custom["valdetor.log_info"] = EnrichmentMetadataSerializer.SerializeLogInfo(log);
            custom["valdetor.activity_info_list"] = EnrichmentMetadataSerializer.SerializeActivityInfoList(log);

            var process = EnrichmentMetadataSerializer.SerializeProcessInfo(enrichment);
            if (process != null)
                custom["valdetor.process_info"] = process;

            var activityCosts = EnrichmentMetadataSerializer.SerializeActivityCosts(enrichment);
            if (activityCosts != null)
                custom["valdetor.activity_costs"] = activityCosts;

            // Performance: prefer the explicit enrichment block when the caller supplied one.
            // Otherwise fall back to deriving it from the log's columns.
            var perfFromEnrichment = EnrichmentMetadataSerializer.SerializePerformance(enrichment);
            // Explicit enrichment completely replaces the values derived from the log columns; the
            // two are not merged.
            var perfFinal = perfFromEnrichment
                ?? EnrichmentMetadataSerializer.SerializePerformanceFromLogColumns(log, plan.PassthroughRenames);
            if (perfFinal != null)
                custom["valdetor.performance"] = perfFinal;

            var guidCols = EnrichmentMetadataSerializer.SerializeGuidColumnsFromLog(log, plan.PassthroughRenames);
            if (guidCols != null)
                custom["valdetor.guid_columns"] = guidCols;

            var enrichmentTree = EnrichmentMetadataSerializer.SerializeEnrichmentTree(enrichment);
            if (enrichmentTree != null)
                custom["valdetor.enrichment"] = enrichmentTree;

            var edges = EnrichmentMetadataSerializer.SerializeEdges(log);
            if (edges != null)
                custom["valdetor.edges"] = edges;

            var conformanceIssues = EnrichmentMetadataSerializer.SerializeConformanceIssues(log);
            if (conformanceIssues != null)
                custom["valdetor.conformance_issues"] = conformanceIssues;

            var workingCalendar = EnrichmentMetadataSerializer.SerializeWorkingCalendar(log);
            if (workingCalendar != null)
                custom["valdetor.working_calendar"] = workingCalendar;

            custom["valdetor.freeze_time"] = EnrichmentMetadataSerializer.SerializeFreezeTime(log);
            custom["valdetor.column_types"] = EnrichmentMetadataSerializer.SerializeColumnMetadata(log, plan.PassthroughRenames);

            var caseConformanceMap = EnrichmentMetadataSerializer.SerializeCaseConformanceMap(log);
            if (caseConformanceMap != null)
                custom["valdetor.case_conformance_map"] = caseConformanceMap;

            // Rows counts events and cases counts enumerated case rows, including cases with no
            // events, which contribute no rows.
            custom["valdetor.row_counts"] = EnrichmentMetadataSerializer.SerializeRowCounts(rows.RowCount, rows.CaseCount);
            custom["valdetor.payload_sha256"] = payloadSha256;

            return custom;
        }

        private static string BuildCreatedByString()
        {
            // Falls back to 0.0.0 when the assembly has no version; the string changes between
            // builds, so the metadata is not byte-stable across versions even when the payload
            // hash is.
            var asm = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0";
            return $"valdetor.Engine.Parquet {asm}";
        }
    }
}
