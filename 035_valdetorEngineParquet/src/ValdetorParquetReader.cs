/*
 * Rebuilds an in-memory SuperLog, with a case table and an event table, from a parquet file whose
 * file-level key/value metadata carries JSON blobs describing the log. ReadAsync(Stream) drives
 * the whole pipeline: it rejects the encrypted envelope, reads every row group into one array per
 * column, splits columns into reserved, case and event columns, promotes some string columns to
 * TimeSpan or Guid, then BuildSuperLog creates the rows while typed RowApplier objects copy the
 * values in. After the build, metadata passes set column settings, activity and edge info,
 * conformance issues, calendar and sort settings. The encrypted overloads unwrap to a byte array
 * and then take the same path. The type promotions must run before BuildSuperLog, and the static
 * ProfileSink, shared by every call, receives per-phase timings when set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Parquet;
using Parquet.Data;
using Parquet.Schema;

namespace valdetor.Engine.Parquet
{
    /// <summary>
    /// Reads a parquet file produced by <see cref="ValdetorParquetWriter"/> and
    /// reconstructs a fully-populated <see cref="SuperLog"/> graph from the
    /// column data and the file-level custom metadata.
    /// </summary>
    public static class ValdetorParquetReader
    {
        /// <summary>
        /// Reads a parquet file and returns the reconstituted <see cref="SuperLog"/>.
        /// </summary>
        public static async Task<SuperLog> ReadAsync( string parquetPath )
        {
            if ( parquetPath == null )
                throw new ArgumentNullException( nameof( parquetPath ) );

            // The file stream is disposed when this method returns, which is safe for the result
            // because ReadAsync(Stream) copies every column into arrays before it builds the log.
            await using var fs = File.OpenRead( parquetPath );
            return await ReadAsync( fs );
        }

        /// <summary>
        /// Reads an AES-256-GCM encrypted parquet file (produced by
        /// <see cref="ValdetorParquetWriter.WriteEncryptedAsync"/>) with the
        /// tenant key and returns the reconstituted <see cref="SuperLog"/>.
        /// Encrypted and plaintext files are distinct formats and must be
        /// loaded with their respective methods.
        /// </summary>
        public static async Task<SuperLog> ReadEncryptedAsync( string parquetPath, byte [] key )
        {
            if ( parquetPath == null )
                throw new ArgumentNullException( nameof( parquetPath ) );

            // The file is opened here and handed to the stream overload, so the decryption logic
            // lives in one place. The stream is disposed after the await, by which time Unwrap has
            // already produced the full plaintext array.
            await using var fs = File.OpenRead( parquetPath );
            return await ReadEncryptedAsync( fs, key );
        }

        /// <summary>
        /// Stream-based counterpart of <see cref="ReadEncryptedAsync(string, byte[])"/>.
        /// </summary>
        public static async Task<SuperLog> ReadEncryptedAsync( Stream parquetStream, byte [] key )
        {
            if ( parquetStream == null )
                throw new ArgumentNullException( nameof( parquetStream ) );
            if ( key == null )
                throw new ArgumentNullException( nameof( key ) );

            // The whole decrypted payload is held as one byte array, so peak memory is at least
            // the plaintext size plus the column arrays built later. Wrapping it in a read-only
            // MemoryStream gives a seekable stream, which means the envelope header check in
            // ReadAsync really runs instead of being skipped as it is for unseekable input.
            byte [] plaintext = ValdetorParquetEnvelope.Unwrap( parquetStream, key );
            using var ms = new MemoryStream( plaintext, writable: false );
            return await ReadAsync( ms );
        }

        /// <summary>
        /// Stream-based counterpart of <see cref="ReadAsync(string)"/>.
        /// Supports plaintext valdetor parquet only — when the stream
        /// begins with the MZP1 envelope magic, throws
        /// <see cref="InvalidDataException"/> directing the caller
        /// to <see cref="ReadEncryptedAsync(Stream, byte[])"/>.
        /// </summary>
        public static async Task<SuperLog> ReadAsync( Stream parquetStream )
        {
            if ( parquetStream == null )
                throw new ArgumentNullException( nameof( parquetStream ) );

            // Optional profiling — set ProfileSink before calling ReadAsync to
            // receive per-phase wall-clock timings. Each phase reports the time
            // elapsed since the previous phase.
            Stopwatch? profile = ProfileSink == null ? null : Stopwatch.StartNew();

            // Detect mzp1-encrypted data being routed to the plaintext reader
            // up front, with a clear directive at the API to call.
            await CheckNotEncryptedAsync( parquetStream );
            // With no sink set, profile is null and every EmitProfile call returns at once, so
            // profiling costs nothing beyond the null checks.
            EmitProfile( profile, "check_not_encrypted" );

            // The third argument keeps the caller's stream open when the reader is disposed at the
            // end of this method; the caller still owns the stream. The reader lives only until
            // ReadAsync returns, after all columns have been copied out of it.
            await using ParquetReader reader =
                await ParquetReader.CreateAsync( parquetStream, null, true );
            EmitProfile( profile, "parquet_open" );

            // Custom metadata is at file level (KeyValueMetadata in the Parquet
            // Thrift FileMetaData).
            var customMeta = new Dictionary<string, string>( reader.CustomMetadata, StringComparer.Ordinal );
            EmitProfile( profile, "read_custom_meta" );

            // The schema's DataFields order is used both for reading the columns and for the order
            // in which attribute columns are later added to the tables. customMeta, built just
            // above with an ordinal comparer, is the only source for every later metadata lookup,
            // so key names must match their case exactly.
            ParquetSchema schema = reader.Schema;

            // rowCount is the sum of the row-group row counts, while each array's length is the
            // sum of what each group returned for that column. BuildSuperLog indexes every array
            // from 0 to rowCount - 1, so the two must agree.
            var (columnData, rowCount) = await ReadAllColumnsAsync( reader, schema );
            EmitProfile( profile, "read_all_columns" );

            // Case-attribute metadata drives the case-table partition: any
            // persisted column whose name appears in this list rebuilds into
            // log.CaseTable; everything else rebuilds into log.EventTable.
            // Must be read BEFORE SplitColumns.
            HashSet<string> caseColumnNames = ReadCaseColumnNames( customMeta );

            // SplitColumns throws InvalidOperationException when case_id, activity or timestamp is
            // absent. That check happens here, after all column data has already been read into
            // memory.
            ColumnSplit split = SplitColumns( schema, caseColumnNames );
            EmitProfile( profile, "split_columns" );

            // Performance attributes are stored as duration strings on disk.
            // Upgrade those payload columns to TypeEnum.TimeSpan with
            // Nullable<TimeSpan>[] data BEFORE BuildSuperLog so the row
            // appliers bind to a TimeSpanApplier.
            List<PerformanceAttributeInfo> performanceAttributes = ReadPerformanceAttributeMetadata( customMeta );
            // This upgrade only looks at case-side columns. A performance name that lands on the
            // event side stays a string column here and is promoted only if valdetor.column_types
            // also declares it as TimeSpan.
            UpgradePerformanceColumnsToTimeSpan( performanceAttributes, split, columnData );
            EmitProfile( profile, "upgrade_performance_columns" );

            // Guid promotion runs before the declared-TimeSpan pass. Once a column holds Guid data
            // its type is no longer String, so a later TimeSpan declaration for the same name is
            // skipped by that pass's String type check.
            UpgradeGuidColumnsFromString( ReadGuidColumnNames( customMeta ), split, columnData );
            EmitProfile( profile, "upgrade_guid_columns" );

            UpgradeDeclaredTimeSpanColumns( ReadDeclaredTimeSpanColumnNames( customMeta ), split, columnData );
            EmitProfile( profile, "upgrade_declared_timespan_columns" );

            // Only a case-insensitive "true" selects the pre-sorted build. A missing key or any
            // other value selects the general path in BuildSuperLog, which tolerates interleaved
            // case ids.
            bool eventsPreSorted = IsEventsPreSortedFlagTrue( customMeta );
            SuperLog log = BuildSuperLog( columnData, rowCount, split, eventsPreSorted );

            // The outer stopwatch kept running through BuildSuperLog, whose sub-phases report
            // through their own stopwatch. Restarting it here keeps that whole span out of the
            // next phase's timing, so no total for the build is emitted at this level.
            profile?.Restart();

            // Re-assert ColumnType/DisplayFormat on the performance columns
            // now that they exist as TimeSpan-backed SuperColumns.
            ApplyPerformanceColumnMetadata( log, performanceAttributes );
            // Only case-table columns are considered by this pass. For each matching column it
            // sets the Performance column type and the TimeSpan display format.
            EmitProfile( profile, "apply_performance_metadata" );

            // ApplyMetadata runs after the performance pass. If valdetor.column_types also lists a
            // performance column, its column_type and display_format overwrite the values set just
            // above.
            ApplyMetadata( log, customMeta );
            EmitProfile( profile, "apply_metadata" );

            return log;
        }

        /// <summary>
        /// Reports the milliseconds since the last restart under the given phase name, then
        /// restarts the stopwatch. A null stopwatch means profiling was off when the read began.
        /// ProfileSink is read again on every call, so clearing it in the middle of a read stops
        /// the reports without an error.
        /// </summary>
        private static void EmitProfile( Stopwatch? sw, string phase )
        {
            if ( sw == null )
                return;
            ProfileSink?.Invoke( phase, sw.ElapsedMilliseconds );
            sw.Restart();
        }

        /// <summary>
        /// Optional profiling sink. Receives <c>(phaseName, elapsedMs)</c>
        /// pairs as <see cref="ReadAsync(Stream)"/> walks through its
        /// stages. Null disables profiling.
        /// </summary>
        public static Action<string, long>? ProfileSink { get; set; }

        /// <summary>
        /// Peeks at the first four bytes and restores the position, so the parquet reader still
        /// sees the stream from where the caller left it. An unseekable stream is not checked at
        /// all, because the peeked bytes could not be put back. A read that returns fewer than four
        /// bytes is treated as not encrypted and passed on to the parquet reader.
        /// </summary>
        private static async Task CheckNotEncryptedAsync( Stream stream )
        {
            if ( !stream.CanSeek )
                return;
            long origin = stream.Position;
            byte [] head = new byte[ 4 ];
            int got = await stream.ReadAsync( head.AsMemory() );
            stream.Position = origin;

            if ( got == 4 && ValdetorParquetEnvelope.IsValdetorEnvelope( head ) )
            {
                throw new InvalidDataException(
                    "This is an AES-256-GCM encrypted valdetor parquet file (MZP1 magic). " +
                    "Call ValdetorParquetReader.ReadEncryptedAsync(path, key) with the tenant " +
                    "key instead of ReadAsync." );
            }
        }

        /// <summary>
        /// Reads the row groups in order and appends each group's array for a column to what came
        /// before, so index i refers to the same record in every column. Each later group
        /// reallocates and copies the array built so far. For example, three groups of 1,000 rows
        /// copy 1,000 and then 2,000 existing elements before the final 3,000-element array exists.
        /// </summary>
        private static async Task<(Dictionary<string, Array> columnData, int rowCount)>
            ReadAllColumnsAsync( ParquetReader reader, ParquetSchema schema )
        {
            // Merge fragments from every row group into one Array per column.
            var columnData = new Dictionary<string, Array>( StringComparer.Ordinal );
            int rowCount = 0;

            DataField[] dataFields = schema.DataFields;
            for ( int g = 0; g < reader.RowGroupCount; g++ )
            {
                using ( ParquetRowGroupReader rowGroup = reader.OpenRowGroupReader( g ) )
                {
                    foreach ( DataField field in dataFields )
                    {
                        Array columnValues = await ParquetColumnIO.ReadColumnAsync( rowGroup, field );
                        if ( columnData.TryGetValue( field.Name, out Array? existing ) )
                        {
                            // The combined array takes its element type from the first group's
                            // array, for example int?[] stays int?[]. This keeps the typed pattern
                            // checks in BuildApplier, such as int[] against int?[], working on one
                            // consistent array type per column.
                            Array combined = Array.CreateInstance( existing.GetType().GetElementType()!, existing.Length + columnValues.Length );
                            Array.Copy( existing, 0, combined, 0, existing.Length );
                            Array.Copy( columnValues, 0, combined, existing.Length, columnValues.Length );
                            columnData[ field.Name ] = combined;
                        }
                        else
                        {
                            columnData[ field.Name ] = columnValues;
                        }
                    }
                    // The total row count comes from the row-group metadata, not from the lengths
                    // of the arrays.
                    rowCount += (int) rowGroup.RowCount;
                }
            }

            return ( columnData, rowCount );
        }

        /// <summary>
        /// Pulls the canonical case-attribute name set from
        /// <c>valdetor.case_columns</c>. These are the only columns the reader
        /// treats as case attributes; everything else goes to the event table.
        /// Empty/absent metadata yields an empty set, so every payload column
        /// becomes an event attribute.
        /// </summary>
        private static HashSet<string> ReadCaseColumnNames( Dictionary<string, string> meta )
        {
            // Names are compared ordinally, so "Amount" and "amount" are distinct columns, and
            // duplicate names in the JSON list collapse into one entry.
            var names = new HashSet<string>( StringComparer.Ordinal );
            if ( !meta.TryGetValue( "valdetor.case_columns", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return names;

            try
            {
                // The value must be a JSON array of strings, for example ["region","priority"]. A
                // JSON null deserialises to a null list and leaves the set empty.
                var parsed = JsonSerializer.Deserialize<List<string>>( raw );
                if ( parsed != null )
                {
                    foreach ( var n in parsed )
                        names.Add( n );
                }
            }
            catch ( JsonException )
            {
                // A malformed metadata key shouldn't blow up the whole read.
                // Empty set falls through to "every payload column is an
                // event attribute".
            }
            return names;
        }

        /// <summary>
        /// Only the literal "true" in any letter case counts, for example "True" or "TRUE". Values
        /// such as "1" or "yes" read as false.
        /// </summary>
        private static bool IsEventsPreSortedFlagTrue( Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.events_pre_sorted", out string? raw ) )
                return false;
            return string.Equals( raw, "true", StringComparison.OrdinalIgnoreCase );
        }

        /// <summary>
        /// Walks the schema once. It picks out the six reserved on-disk names, matched exactly and
        /// case-sensitively, and classifies every other field by CLR type and by membership in the
        /// case-name set. Reserved columns get fixed runtime names, for example on-disk "case_id"
        /// becomes "CaseId". Attribute columns keep their on-disk name unless it clashes with a
        /// reserved runtime name.
        /// </summary>
        private static ColumnSplit SplitColumns( ParquetSchema schema, HashSet<string> caseColumnNames )
        {
            string? caseIdPhysical = null;
            string? activityPhysical = null;
            string? timestampPhysical = null;
            string? expectedOrderPhysical = null;
            string? resourcePhysical = null;
            string? startTimestampPhysical = null;
            // Each tuple is (runtime name, physical name, type). Both names start out equal, and
            // only the runtime name changes if RenameCollidingPassthroughs has to add a suffix.
            var events = new List<(string, string, TypeEnum)>();
            var cases = new List<(string, string, TypeEnum)>();

            foreach ( DataField field in schema.DataFields )
            {
                string name = field.Name;

                // A reserved name is captured here even if it is also listed in
                // valdetor.case_columns. The continue keeps it out of both attribute lists.
                if ( name == "case_id" )
                {
                    caseIdPhysical = name;
                    continue;
                }
                if ( name == "activity" )
                {
                    activityPhysical = name;
                    continue;
                }
                if ( name == "timestamp" )
                {
                    timestampPhysical = name;
                    continue;
                }
                if ( name == "expected_order" )
                {
                    expectedOrderPhysical = name;
                    continue;
                }
                if ( name == "resource" )
                {
                    resourcePhysical = name;
                    continue;
                }
                if ( name == "start_timestamp" )
                {
                    startTimestampPhysical = name;
                    continue;
                }

                // MapFieldToTypeEnum throws for any CLR type it does not map, so an attribute
                // column of an unsupported type fails the whole read rather than being dropped.
                TypeEnum type = MapFieldToTypeEnum( field );

                // Membership in valdetor.case_columns means case attribute;
                // anything else is an event attribute.
                bool isEventAttribute = !caseColumnNames.Contains( name );

                if ( isEventAttribute )
                    events.Add( ( name, name, type ) );
                else
                    cases.Add( ( name, name, type ) );
            }

            if ( caseIdPhysical == null || activityPhysical == null || timestampPhysical == null )
            {
                throw new InvalidOperationException(
                    "Parquet file is missing one of the required canonical columns (case_id, activity, timestamp). " +
                    "Was the file produced by ValdetorParquetWriter?" );
            }

            // The special columns are rebuilt under their runtime names.
            // Passthrough columns whose name coincides with one of those
            // reserved runtime names get a numeric suffix so they don't
            // collide on AddColumn.
            var takenNames = new HashSet<string>( StringComparer.Ordinal )
            {
                "CaseId",
                "ActivityName",
                "ActivityTime",
            };
            // Optional reserved names are only taken when the file actually has that column. For
            // example, an attribute named "Resource" keeps its name in a file without a resource
            // column.
            if ( resourcePhysical != null ) takenNames.Add( "Resource" );
            if ( startTimestampPhysical != null ) takenNames.Add( "ActivityStartTime" );
            if ( expectedOrderPhysical != null ) takenNames.Add( "ExpectedOrder" );

            // Event attributes claim names before case attributes because both calls share one
            // set. For example, an event attribute "CaseId" becomes "CaseId_2", and a case
            // attribute that was literally named "CaseId_2" then becomes "CaseId_2_2".
            RenameCollidingPassthroughs( events, takenNames );
            RenameCollidingPassthroughs( cases, takenNames );

            // The three required runtime names are fixed. The optional ones are null when the file
            // lacks the column, and BuildSuperLog uses that null to skip both the column and its
            // applier.
            return new ColumnSplit
            {
                CaseIdColumn = "CaseId",
                ActivityColumn = "ActivityName",
                TimestampColumn = "ActivityTime",
                ExpectedOrderColumn = expectedOrderPhysical != null ? "ExpectedOrder" : null,
                ResourceColumn = resourcePhysical != null ? "Resource" : null,
                StartTimestampColumn = startTimestampPhysical != null ? "ActivityStartTime" : null,

                CaseIdPhysicalColumn = caseIdPhysical,
                ActivityPhysicalColumn = activityPhysical,
                TimestampPhysicalColumn = timestampPhysical,
                ExpectedOrderPhysicalColumn = expectedOrderPhysical,
                ResourcePhysicalColumn = resourcePhysical,
                StartTimestampPhysicalColumn = startTimestampPhysical,

                EventColumns = events,
                CaseColumns = cases,
            };
        }

        /// <summary>
        /// Suffixes any (Name, PhysicalName, Type) triple whose CLR name
        /// collides with a name in <paramref name="takenNames"/>. Names are
        /// appended to the set as they are placed, so later entries can't
        /// pick a name an earlier entry has just claimed either.
        /// </summary>
        private static void RenameCollidingPassthroughs(
            List<(string Name, string PhysicalName, TypeEnum Type)> columns,
            HashSet<string> takenNames )
        {
            // A name not yet taken is claimed as it is. A clashing name tries _2, _3 and so on
            // until one is free; for example, "Resource" with "Resource_2" already taken becomes
            // "Resource_3". The physical name never changes, so columnData is still looked up by
            // the on-disk name.
            for ( int i = 0; i < columns.Count; i++ )
            {
                var (Name, PhysicalName, Type) = columns[i];
                if ( !takenNames.Contains( Name ) )
                {
                    takenNames.Add( Name );
                    continue;
                }

                int suffix = 2;
                string renamed;
                do
                {
                    renamed = $"{Name}_{suffix}";
                    suffix++;
                } while ( takenNames.Contains( renamed ) );

                takenNames.Add( renamed );
                columns[ i ] = ( renamed, PhysicalName, Type );
            }
        }

        /// <summary>
        /// Maps the field's CLR type to the engine type, accepting each scalar in both plain and
        /// nullable form. ReadOnlyMemory&lt;char&gt; also counts as String. Any other type, such as
        /// decimal, raises NotSupportedException naming the column.
        /// </summary>
        private static TypeEnum MapFieldToTypeEnum( DataField field )
        {
            Type clr = field.ClrType;

            if ( clr == typeof( string ) || clr == typeof( ReadOnlyMemory<char> ) )
                return TypeEnum.String;
            if ( clr == typeof( int ) || clr == typeof( int? ) )
                return TypeEnum.Int32;
            if ( clr == typeof( long ) || clr == typeof( long? ) )
                return TypeEnum.Int64;
            if ( clr == typeof( float ) || clr == typeof( float? ) )
                return TypeEnum.Single;
            if ( clr == typeof( double ) || clr == typeof( double? ) )
                return TypeEnum.Double;
            if ( clr == typeof( bool ) || clr == typeof( bool? ) )
                return TypeEnum.Boolean;
            if ( clr == typeof( DateTime ) || clr == typeof( DateTime? ) )
                return TypeEnum.DateTime;

            throw new NotSupportedException(
                $"Parquet column '{field.Name}' has unsupported CLR type {clr.FullName}" );
        }

        /// <summary>
        /// Reads the per-column <c>(new_attribute_name -> activity names)</c>
        /// map stashed by the writer in the <c>valdetor.performance</c> metadata
        /// slot. Returns an empty list if the key is missing or empty.
        /// </summary>
        private static List<PerformanceAttributeInfo> ReadPerformanceAttributeMetadata( Dictionary<string, string> meta )
        {
            // Expects an object with a "pairs" array. Each item holds new_attribute_name plus
            // optional first and second activity names, in single and in array form. Items without
            // a name are skipped.
            var infos = new List<PerformanceAttributeInfo>();
            if ( !meta.TryGetValue( "valdetor.performance", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return infos;

            try
            {
                using JsonDocument doc = JsonDocument.Parse( raw );
                JsonElement root = doc.RootElement;
                if ( !root.TryGetProperty( "pairs", out JsonElement pairs ) || pairs.ValueKind != JsonValueKind.Array )
                    return infos;

                foreach ( JsonElement pair in pairs.EnumerateArray() )
                {
                    string? newAttributeName = ReadString( pair, "new_attribute_name" );
                    if ( string.IsNullOrEmpty( newAttributeName ) )
                        continue;

                    // Single names come first, then the array entries, and duplicates are kept.
                    // For example, first "A", second "B" and first_activity_names ["A","C"] give
                    // [A, B, A, C].
                    var activityNames = new List<string>( capacity: 2 );
                    string? firstActivityName = ReadString( pair, "first_activity_name" );
                    string? secondActivityName = ReadString( pair, "second_activity_name" );
                    if ( !string.IsNullOrEmpty( firstActivityName ) )
                        activityNames.Add( firstActivityName );
                    if ( !string.IsNullOrEmpty( secondActivityName ) )
                        activityNames.Add( secondActivityName );

                    // Array forms of the activity names are appended after
                    // the single-name fields.
                    if ( pair.TryGetProperty( "first_activity_names", out JsonElement firstArr )
                      && firstArr.ValueKind == JsonValueKind.Array )
                    {
                        foreach ( JsonElement n in firstArr.EnumerateArray() )
                        {
                            string? s = n.GetString();
                            if ( !string.IsNullOrEmpty( s ) )
                                activityNames.Add( s );
                        }
                    }
                    if ( pair.TryGetProperty( "second_activity_names", out JsonElement secondArr )
                      && secondArr.ValueKind == JsonValueKind.Array )
                    {
                        foreach ( JsonElement n in secondArr.EnumerateArray() )
                        {
                            string? s = n.GetString();
                            if ( !string.IsNullOrEmpty( s ) )
                                activityNames.Add( s );
                        }
                    }

                    infos.Add( new PerformanceAttributeInfo
                    {
                        AttributeName = newAttributeName,
                        DerivedActivityNames = activityNames.ToArray(),
                    } );
                }
            }
            catch ( JsonException )
            {
                // Clearing discards the pairs parsed before the error, so a malformed blob yields
                // no performance columns rather than a partial set.
                infos.Clear();
            }

            return infos;
        }

        /// <summary>
        /// Mutates <paramref name="columnData"/> and <paramref name="split"/> in
        /// place: every case column whose name appears in
        /// <paramref name="performanceAttributes"/> AND whose physical scalar
        /// type is currently <see cref="TypeEnum.String"/> gets converted to
        /// <see cref="TypeEnum.TimeSpan"/> with parsed
        /// <see cref="System.TimeSpan"/>[]. Has to run BEFORE
        /// <see cref="BuildSuperLog"/> so the row appliers compiled for this
        /// column bind to a TimeSpanApplier.
        /// </summary>
        private static void UpgradePerformanceColumnsToTimeSpan(
            List<PerformanceAttributeInfo> performanceAttributes,
            ColumnSplit split,
            Dictionary<string, Array> columnData )
        {
            if ( performanceAttributes.Count == 0 )
                return;

            // Build a fast name lookup so we only touch the columns we actually
            // declared a performance attribute for. Anything else stays as-is.
            var targetNames = new HashSet<string>( StringComparer.Ordinal );
            foreach ( PerformanceAttributeInfo info in performanceAttributes )
                targetNames.Add( info.AttributeName );

            // Matches on the physical on-disk name, so a column renamed to avoid a reserved name
            // is still found. Its runtime name is kept unchanged in the rewritten tuple.
            for ( int i = 0; i < split.CaseColumns.Count; i++ )
            {
                var (Name, PhysicalName, Type) = split.CaseColumns[ i ];
                if ( !targetNames.Contains( PhysicalName ) )
                    continue;
                if ( Type != TypeEnum.String )
                    continue;
                if ( !columnData.TryGetValue( PhysicalName, out Array? data ) )
                    continue;
                // Only a string[] is converted. A column whose data has some other array type is
                // left untouched, even if the split lists it as String.
                if ( data is not string[] stringData )
                    continue;

                // Empty strings and unparsable text both become null instead of failing. For
                // example, "1.02:03:04" parses to 1 day 2 h 3 min 4 s, while "abc" becomes a
                // missing value. The new array has the same length, so row indices still line up
                // with the other columns.
                var parsed = new TimeSpan?[ stringData.Length ];
                for ( int r = 0; r < stringData.Length; r++ )
                {
                    string? s = stringData[ r ];
                    if ( string.IsNullOrEmpty( s ) )
                        continue;
                    if ( TimeSpan.TryParse( s, CultureInfo.InvariantCulture, out TimeSpan ts ) )
                        parsed[ r ] = ts;
                }

                // The data array and the split tuple must change together. BuildApplier casts the
                // array according to the tuple's type, and for TimeSpan it expects a TimeSpan?[].
                columnData[ PhysicalName ] = parsed;
                split.CaseColumns[ i ] = ( Name, PhysicalName, TypeEnum.TimeSpan );
            }
        }

        /// <summary>
        /// Post-build pass: sets <see cref="SuperColumn.ColumnType"/> and
        /// <see cref="SuperColumn.DisplayFormat"/> on every Performance
        /// attribute the writer tagged. <see cref="SuperTable.AddColumn"/>
        /// always defaults to <c>Data</c> + <c>Text</c>.
        ///
        /// Identifies targets by DataType == <see cref="TypeEnum.TimeSpan"/> AND
        /// presence in the <c>valdetor.performance</c> metadata slot — plain
        /// TimeSpan (non-performance) columns must NOT become Performance attributes.
        /// </summary>
        private static void ApplyPerformanceColumnMetadata(
            SuperLog log,
            List<PerformanceAttributeInfo> performanceAttributes )
        {
            // Looks each attribute up in the case table by its metadata name, which matches the
            // runtime name unless the column was suffixed during the split. Entries that name no
            // case column are skipped, as are columns that stayed non-TimeSpan because their
            // on-disk data was not a string array.
            foreach ( PerformanceAttributeInfo info in performanceAttributes )
            {
                if ( !log.CaseTable.HasColumn( info.AttributeName ) )
                    continue;

                SuperColumn column = log.CaseTable.GetColumn( info.AttributeName );
                if ( column.DataType != TypeEnum.TimeSpan )
                    continue;

                column.ColumnType = SuperColumnType.Performance;
                column.DisplayFormat = DisplayFormatEnum.TimeSpan;

                // Restore the derived-activity mapping only when the writer
                // captured one and the column doesn't carry one yet.
                if ( info.DerivedActivityNames.Length > 0 )
                {
                    // An existing non-empty mapping is kept. ApplyMetadata can still replace it
                    // afterwards from derived_activity_names.
                    if ( column.DerivedActivityNames == null || column.DerivedActivityNames.Length == 0 )
                        column.DerivedActivityNames = info.DerivedActivityNames;
                }
            }
        }

        /// <summary>
        /// Parses the <c>valdetor.guid_columns</c> JSON envelope the writer
        /// emits when one or more columns were stored from
        /// <see cref="System.Guid"/> values. Returns the set of
        /// physical column names (case-sensitive ordinal compare) that need
        /// the String-to-Guid promotion in <see cref="UpgradeGuidColumnsFromString"/>.
        /// Empty set when the key is absent or empty.
        /// </summary>
        private static HashSet<string> ReadGuidColumnNames( Dictionary<string, string> meta )
        {
            // Expects an object whose "names" property is an array of strings, for example
            // {"names":["order_ref"]}. A missing or non-array "names" gives an empty set, and a
            // JsonException clears whatever was collected.
            var names = new HashSet<string>( StringComparer.Ordinal );
            if ( !meta.TryGetValue( "valdetor.guid_columns", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return names;

            try
            {
                using var doc = JsonDocument.Parse( raw );
                if ( !doc.RootElement.TryGetProperty( "names", out JsonElement arr )
                  || arr.ValueKind != JsonValueKind.Array )
                {
                    return names;
                }

                foreach ( JsonElement n in arr.EnumerateArray() )
                {
                    string? s = n.GetString();
                    if ( !string.IsNullOrEmpty( s ) )
                        names.Add( s );
                }
            }
            catch ( JsonException )
            {
                names.Clear();
            }

            return names;
        }

        /// <summary>
        /// Walks the <c>valdetor.column_types</c> metadata and returns the
        /// column names declared as <see cref="TypeEnum.TimeSpan"/> in either
        /// the case- or event-side section. Used by
        /// <see cref="UpgradeDeclaredTimeSpanColumns"/> to promote string
        /// payloads to their declared TimeSpan DataType.
        /// </summary>
        private static HashSet<string> ReadDeclaredTimeSpanColumnNames( Dictionary<string, string> meta )
        {
            // Compares each entry's numeric data_type with the integer value of TypeEnum.TimeSpan,
            // so the stored number must match this build's enum numbering. Names from the case and
            // event sections go into one set, and that set is applied to both column lists.
            var names = new HashSet<string>( StringComparer.Ordinal );
            if ( !meta.TryGetValue( "valdetor.column_types", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return names;

            try
            {
                using var doc = JsonDocument.Parse( raw );
                JsonElement root = doc.RootElement;
                // A missing or non-array section is skipped on its own, so a blob with only
                // event_columns still yields names.
                void CollectTimeSpanNames( string section )
                {
                    if ( !root.TryGetProperty( section, out JsonElement arr ) || arr.ValueKind != JsonValueKind.Array )
                        return;
                    foreach ( JsonElement entry in arr.EnumerateArray() )
                    {
                        int? dataType = ReadInt32( entry, "data_type" );
                        if ( dataType != (int) TypeEnum.TimeSpan )
                            continue;
                        string? name = ReadString( entry, "name" );
                        if ( !string.IsNullOrEmpty( name ) )
                            names.Add( name );
                    }
                }
                CollectTimeSpanNames( "case_columns" );
                CollectTimeSpanNames( "event_columns" );
            }
            catch ( JsonException )
            {
                names.Clear();
            }

            return names;
        }

        /// <summary>
        /// Walks both case and event column splits and, for any column whose
        /// name appears in <paramref name="timeSpanColumnNames"/>, promotes a
        /// <see cref="TypeEnum.String"/>-typed payload to
        /// <see cref="TypeEnum.TimeSpan"/> with parsed
        /// <see cref="System.TimeSpan"/>[].
        /// </summary>
        private static void UpgradeDeclaredTimeSpanColumns(
            HashSet<string> timeSpanColumnNames,
            ColumnSplit split,
            Dictionary<string, Array> columnData )
        {
            if ( timeSpanColumnNames.Count == 0 )
                return;

            // Match by runtime name (the first tuple element) OR by physical
            // name (the second), so a collision-renamed column is still found.
            void UpgradeColumns(
                List<(string Name, string PhysicalName, TypeEnum Type)> columns )
            {
                for ( int i = 0; i < columns.Count; i++ )
                {
                    var (name, physicalName, type) = columns[ i ];

                    bool isTimeSpanByName = timeSpanColumnNames.Contains( name ) ||
                        timeSpanColumnNames.Contains( physicalName );
                    if ( !isTimeSpanByName )
                        continue;

                    // This type check skips columns that the performance or Guid passes have
                    // already converted, so each column is converted at most once.
                    if ( type != TypeEnum.String )
                        continue;

                    if ( !columnData.TryGetValue( physicalName, out Array? data ) )
                        continue;
                    if ( data is not string[] stringData )
                        continue;

                    var parsed = new TimeSpan?[ stringData.Length ];
                    for ( int r = 0; r < stringData.Length; r++ )
                    {
                        string? s = stringData[ r ];
                        if ( string.IsNullOrEmpty( s ) )
                            continue;
                        if ( TimeSpan.TryParse( s, CultureInfo.InvariantCulture, out TimeSpan ts ) )
                            parsed[ r ] = ts;
                    }

                    // The replacement array is stored under the physical name, which BuildSuperLog
                    // uses to fetch the source array for each applier.
                    columnData[ physicalName ] = parsed;
                    columns[ i ] = ( name, physicalName, TypeEnum.TimeSpan );
                }
            }

            UpgradeColumns( split.CaseColumns );
            UpgradeColumns( split.EventColumns );
        }

        /// <summary>
        /// In-place counterpart of <see cref="UpgradePerformanceColumnsToTimeSpan"/>
        /// for Guid columns. Walks both case and event split lists, finds
        /// columns whose physical name appears in <paramref name="guidColumnNames"/>,
        /// type-checks for <see cref="TypeEnum.String"/>, parses each cell as
        /// a <see cref="System.Guid"/>, and rewrites both
        /// <paramref name="columnData"/> and the split tuple to
        /// <c>(Name, PhysicalName, TypeEnum.Guid)</c>. No-op when the name
        /// set is empty.
        /// </summary>
        private static void UpgradeGuidColumnsFromString(
            HashSet<string> guidColumnNames,
            ColumnSplit split,
            Dictionary<string, Array> columnData )
        {
            if ( guidColumnNames.Count == 0 )
                return;

            // Unlike the declared-TimeSpan pass, this pass matches only the physical name. A
            // column whose runtime name was suffixed is still found by its on-disk name.
            UpgradeColumnsToGuid( guidColumnNames, split.CaseColumns, columnData );
            UpgradeColumnsToGuid( guidColumnNames, split.EventColumns, columnData );
        }

        private static void UpgradeColumnsToGuid(
            HashSet<string> targets,
            List<(string Name, string PhysicalName, TypeEnum Type)> columns,
            Dictionary<string, Array> columnData )
        {
            for ( int i = 0; i < columns.Count; i++ )
            {
                var (Name, PhysicalName, Type) = columns[ i ];
                if ( !targets.Contains( PhysicalName ) )
                    continue;
                if ( Type != TypeEnum.String )
                    continue;
                if ( !columnData.TryGetValue( PhysicalName, out Array? data ) )
                    continue;
                if ( data is not string[] stringData )
                    continue;

                // Guid.TryParse accepts the standard textual Guid formats. Blank or unparsable
                // cells become null, so "not-a-guid" leaves that one row empty while the rest of
                // the column converts.
                var parsed = new Guid?[ stringData.Length ];
                for ( int r = 0; r < stringData.Length; r++ )
                {
                    string? s = stringData[ r ];
                    if ( string.IsNullOrEmpty( s ) )
                        continue;
                    if ( Guid.TryParse( s, out Guid g ) )
                        parsed[ r ] = g;
                }

                columnData[ PhysicalName ] = parsed;
                columns[ i ] = ( Name, PhysicalName, TypeEnum.Guid );
            }
        }

        /// <summary>
        /// Builds the <see cref="SuperLog"/> entirely from already-columnar
        /// in-memory parquet data. When events are pre-sorted by case, case
        /// and event rows are created in parallel chunks and the case-side
        /// columns are bulk-applied; otherwise rows are created one event at
        /// a time. Event-side columns are always bulk-applied afterwards, and
        /// the build finishes with a single <see cref="SuperLog.FinishTables"/>.
        /// </summary>
        private static SuperLog BuildSuperLog(
            Dictionary<string, Array> columnData,
            int rowCount,
            ColumnSplit split,
            bool eventsPreSorted )
        {
            // Optional fine-grained profile sink (see ProfileSink). Phase
            // names emitted as "build_super_log:<sub>".
            Stopwatch? buildSw = ProfileSink == null ? null : Stopwatch.StartNew();
            // All columns are added before FinishTableSetup receives the row capacities. The case
            // table starts with the case-id column and the event table with activity and
            // timestamp, followed by the optional reserved columns and then the attributes in
            // schema order.
            var superLog = new SuperLog();

            // Pre-allocate column slots in the same (case, event) split we
            // read from disk.
            superLog.CaseTable.AddColumn( split.CaseIdColumn, TypeEnum.String, false );
            foreach ( var (name, _, type) in split.CaseColumns )
                superLog.CaseTable.AddColumn( name, type, false );

            superLog.EventTable.AddColumn( split.ActivityColumn, TypeEnum.String, false );
            superLog.EventTable.AddColumn( split.TimestampColumn, TypeEnum.DateTime, false );
            // Expected order is added as Int64, so its on-disk data must be a long or nullable
            // long array for BuildApplier's cast further down to succeed.
            if ( split.ExpectedOrderColumn != null )
                superLog.EventTable.AddColumn( split.ExpectedOrderColumn, TypeEnum.Int64, false );
            if ( split.ResourceColumn != null )
                superLog.EventTable.AddColumn( split.ResourceColumn, TypeEnum.String, false );
            if ( split.StartTimestampColumn != null )
                superLog.EventTable.AddColumn( split.StartTimestampColumn, TypeEnum.DateTime, false );
            foreach ( var (name, _, type) in split.EventColumns )
                superLog.EventTable.AddColumn( name, type, false );

            EmitProfile( buildSw, "build_super_log:schema_setup" );

            // First pass: compute distinct case count, and capture per-case
            // row runs when events are pre-sorted (consecutive case_id).
            string[] caseIdData = (string[])columnData[ split.CaseIdPhysicalColumn ];
            // The case-id data must be a string[] for the cast above. A null id is treated as the
            // empty string throughout, so all rows with a null case id belong to one case.
            int distinctCaseCount;
            int[]? eventsPerCase = null;
            // Counts runs of equal adjacent ids. For example, ids A,A,B,B,B,C give runs [2,3,1]
            // and three cases. An id that reappears after a different one starts a new run, so on
            // this path A,B,A counts as three cases.
            if ( eventsPreSorted )
            {
                var runs = new List<int>();
                int currentRun = 0;
                string? currentId = null;
                for ( int i = 0; i < rowCount; i++ )
                {
                    string id = caseIdData[ i ] ?? string.Empty;
                    if ( i == 0 || !string.Equals( id, currentId, System.StringComparison.Ordinal ) )
                    {
                        if ( currentRun > 0 )
                            runs.Add( currentRun );
                        currentId = id;
                        currentRun = 1;
                    }
                    else
                    {
                        currentRun++;
                    }
                }
                // Adds the final run. With zero rows, currentRun stays 0, so runs is empty and
                // distinctCaseCount is 0.
                if ( currentRun > 0 )
                    runs.Add( currentRun );
                distinctCaseCount = runs.Count;
                eventsPerCase = runs.ToArray();
            }
            else
            {
                // Without pre-sorting only the number of distinct ids is needed here. The ids
                // themselves are found again through caseLookup when the rows are populated.
                var seenIds = new HashSet<string>( StringComparer.Ordinal );
                for ( int i = 0; i < rowCount; i++ )
                    seenIds.Add( caseIdData[ i ] ?? string.Empty );
                distinctCaseCount = seenIds.Count;
            }

            EmitProfile( buildSw, "build_super_log:dedup_cases" );

            // Math.Max keeps both capacities at least 1, so a file with zero rows still sets up
            // one case slot and one event slot.
            superLog.CaseTable.FinishTableSetup( Math.Max( 1, distinctCaseCount ) );
            superLog.EventTable.FinishTableSetup( Math.Max( 1, rowCount ) );
            EmitProfile( buildSw, "build_super_log:finish_table_setup" );

            // Registers which runtime columns hold the case id, timestamp, activity, resource,
            // start time and expected order. The optional ones are passed as null when absent.
            superLog.SetSpecialColumnNames(
                split.CaseIdColumn,
                split.TimestampColumn,
                split.ActivityColumn,
                split.ResourceColumn,
                split.StartTimestampColumn,
                split.ExpectedOrderColumn );
            EmitProfile( buildSw, "build_super_log:set_special_columns" );

            // RowAppliers carry their typed source array — no per-row GetValue,
            // no per-row type dispatch.
            var caseAppliers = new List<RowApplier>( split.CaseColumns.Count );
            // The case-id column gets no applier; it is stamped separately for each case below.
            // Each case applier reads its value from one event row of that case.
            foreach ( var (kind, physical, colType) in split.CaseColumns )
                caseAppliers.Add( BuildApplier( kind, colType, columnData[ physical ] ) );

            var eventAppliers = new List<RowApplier>(
                split.EventColumns.Count + ( split.ExpectedOrderColumn != null ? 1 : 0 )
                + ( split.ResourceColumn != null ? 1 : 0 ) + ( split.StartTimestampColumn != null ? 1 : 0 ) );
            // Activity data must be a string[], and timestamp data a DateTime[] or DateTime?[].
            // BuildApplier throws for anything else. The appliers are built in the same order in
            // which the event columns were added above.
            eventAppliers.Add( BuildApplier( split.ActivityColumn, TypeEnum.String, columnData[ split.ActivityPhysicalColumn ] ) );
            eventAppliers.Add( BuildApplier( split.TimestampColumn, TypeEnum.DateTime, columnData[ split.TimestampPhysicalColumn ] ) );
            if ( split.ExpectedOrderColumn != null && split.ExpectedOrderPhysicalColumn != null )
                eventAppliers.Add( BuildApplier( split.ExpectedOrderColumn, TypeEnum.Int64, columnData[ split.ExpectedOrderPhysicalColumn ] ) );
            if ( split.ResourceColumn != null && split.ResourcePhysicalColumn != null )
                eventAppliers.Add( BuildApplier( split.ResourceColumn, TypeEnum.String, columnData[ split.ResourcePhysicalColumn ] ) );
            if ( split.StartTimestampColumn != null && split.StartTimestampPhysicalColumn != null )
                eventAppliers.Add( BuildApplier( split.StartTimestampColumn, TypeEnum.DateTime, columnData[ split.StartTimestampPhysicalColumn ] ) );
            foreach ( var (kind, physical, colType) in split.EventColumns )
                eventAppliers.Add( BuildApplier( kind, colType, columnData[ physical ] ) );

            RowApplier[] caseAppliersArr = caseAppliers.ToArray();
            RowApplier[] eventAppliersArr = eventAppliers.ToArray();

            // caseLookup is used only on the general path and casesArr only on the pre-sorted
            // path. Exactly one of them ends up non-null, and it becomes the case list passed to
            // FinishTables.
            Dictionary<string, SuperCaseRow>? caseLookup = null;
            string caseIdColumnName = split.CaseIdColumn;
            int caseIdx = 0;
            SuperCaseRow[]? casesArr = null;
            var eventRows = new SuperEventRow[ rowCount ];

            // Direct access to the event table's InternalCaseId array and the
            // case table's case-id string-index array, when available.
            SuperColumn? internalCaseIdColumn = superLog.EventTable.GetColumnOrNull( "InternalCaseId" );
            // When the event table exposes an Int32 InternalCaseId column whose array covers every
            // row, internal case ids are written straight into that array. Otherwise the per-row
            // setters are used.
            int?[]? internalCaseIdIndex = internalCaseIdColumn?.GetIntArray();
            bool internalCaseIdDirect = internalCaseIdIndex != null && internalCaseIdIndex.Length >= rowCount
                && internalCaseIdColumn!.DataType == TypeEnum.Int32;
            // In the same way, when the case-id column is String-typed with an index array, each
            // case's id is interned in the log's StringCache and the returned index is stored
            // directly in that array.
            SuperColumn? caseIdColumn = superLog.CaseTable.GetColumnOrNull( caseIdColumnName );
            int[]? caseIdIndexSplit = caseIdColumn?.GetStringArray();
            bool splitForCache = caseIdIndexSplit != null && caseIdColumn!.DataType == TypeEnum.String;
            StringCache caseIdStringCache = superLog.StringCache;

            EmitProfile( buildSw, "build_super_log:populate_rows_setup" );

            // The fine-grained timings below add up raw Stopwatch ticks over all rows and convert
            // them to milliseconds once, after population.
            bool caseColDispatchProfile = ( ProfileSink != null );
            long perfTicksSumCaseDispatch = 0;
            long perfTicksSumEventRowCreate = 0;

            // Pre-sorted path: each case's events form one contiguous block, so case c owns rows
            // offset[c] up to offset[c+1] and no dictionary is needed.
            if ( eventsPreSorted && eventsPerCase != null )
            {
                int totalCases = eventsPerCase.Length;
                casesArr = new SuperCaseRow[ totalCases ];
                var caseRowOffsets = new int[ totalCases + 1 ];
                int running = 0;
                // Builds prefix sums of the run lengths. For example, runs [2,3,1] give offsets
                // [0,2,5,6], and the last entry equals rowCount.
                for ( int i = 0; i < totalCases; i++ )
                {
                    caseRowOffsets[ i ] = running;
                    running += eventsPerCase[ i ];
                }
                caseRowOffsets[ totalCases ] = running;

                long twDispatch0 = caseColDispatchProfile ? Stopwatch.GetTimestamp() : 0;

                // Create case and event rows in parallel across chunks of
                // consecutive cases; each case's events are independent of
                // every other case's events.
                var eventTable = superLog.EventTable;
                var caseTable = superLog.CaseTable;
                // Each chunk writes only its own case indices and those cases' event rows, so no
                // two parallel tasks touch the same slot of casesArr2 or eventRowsRef.
                int[] eventsPerCaseRef = eventsPerCase;
                int[] caseRowOffsetsRef = caseRowOffsets;
                SuperCaseRow[] casesArr2 = casesArr;
                SuperEventRow[] eventRowsRef = eventRows;

                // Groups 256 cases into each parallel work item. For example, 1,000 cases give
                // (1000 + 255) / 256 = 4 chunks, and the last one covers cases 768 to 999.
                const int chunkSize = 256;
                int totalChunks = ( totalCases + chunkSize - 1 ) / chunkSize;

                System.Threading.Tasks.Parallel.For( 0, totalChunks, chunkIdx =>
                {
                    int fromInclusive = chunkIdx * chunkSize;
                    int toExclusive = Math.Min( fromInclusive + chunkSize, totalCases );
                    for ( int caseIndex = fromInclusive; caseIndex < toExclusive; caseIndex++ )
                    {
                        int rowStart = caseRowOffsetsRef[ caseIndex ];
                        int eventCount = eventsPerCaseRef[ caseIndex ];
                        // Each case row is created with its case index as its row index, so case
                        // order follows the order of the runs in the file.
                        var newCase = new SuperCaseRow( caseTable, caseIndex );
                        casesArr2[ caseIndex ] = newCase;
                        for ( int e = 0; e < eventCount; e++ )
                        {
                            int rowIdx = rowStart + e;
                            // The case's internal id is stamped on its events below, once it is known.
                            eventRowsRef[ rowIdx ] = new SuperEventRow( eventTable, rowIdx ) { Case = newCase };
                        }
                        // The case is handed the shared event array together with its start and
                        // count, so its events are exactly its contiguous block.
                        newCase.AttachEventsBatch( eventRowsRef, rowStart, eventCount );
                    }
                } );

                long twDispatch1 = caseColDispatchProfile ? Stopwatch.GetTimestamp() : 0;

                // The rows above were built with explicit indices rather than through GetNextCase
                // or GetNextRowIndex, so each table's row count is set here in one call.
                caseTable.SetRowCount( totalCases );
                eventTable.SetRowCount( rowCount );

                // Stamp the case id on every case and the internal case id
                // on every event row of that case.
                for ( int caseIndex = 0; caseIndex < totalCases; caseIndex++ )
                {
                    int rowStart = caseRowOffsetsRef[ caseIndex ];
                    int eventCount = eventsPerCaseRef[ caseIndex ];
                    SuperCaseRow theCase = casesArr2[ caseIndex ];

                    // This stamping loop runs on one thread in case order and reads the case id
                    // from the case's first event row. On the direct path, the StringCache index
                    // of the id also serves as the internal case id stamped on the events.
                    // Otherwise the id is set through SetValue and the internal id is read back
                    // from the case.
                    int internalCaseId;
                    if ( splitForCache )
                    {
                        string caseId = caseIdData[ rowStart ] ?? string.Empty;
                        internalCaseId = caseIdStringCache.FindIndexOrAdd( caseId );
                        caseIdIndexSplit![ caseIndex ] = internalCaseId;
                        theCase.SetCachedInternalCaseId( internalCaseId );
                    }
                    else
                    {
                        theCase.SetValue( caseIdColumnName, caseIdData[ rowStart ] ?? string.Empty );
                        internalCaseId = theCase.InternalCaseId;
                    }

                    // Array.Fill writes the same internal id into the case's contiguous event
                    // range. For example, offset 2 and count 3 fill rows 2, 3 and 4.
                    if ( internalCaseIdDirect )
                    {
                        Array.Fill( internalCaseIdIndex!, (int?) internalCaseId, rowStart, eventCount );
                    }
                    else
                    {
                        for ( int e = 0; e < eventCount; e++ )
                            eventRowsRef[ rowStart + e ].SetInternalCaseId( internalCaseId );
                    }
                }

                // Case attributes are bulk-applied only after every case exists and has its id.
                // Each applier reads the value at the case's first event row offset.
                foreach ( var applier in caseAppliersArr )
                {
                    applier.BulkApplyCaseColumn( superLog.CaseTable, casesArr2, caseRowOffsetsRef, totalCases );
                }

                // On this path only the parallel creation span is timed, and it is reported as
                // case_dispatch. event_row_create stays 0 because the event rows were created
                // inside that same span.
                if ( caseColDispatchProfile )
                {
                    perfTicksSumCaseDispatch = twDispatch1 - twDispatch0;
                    perfTicksSumEventRowCreate = 0;
                }
            }
            else
            {
                // General path: rows are handled in file order, and a dictionary maps each case id
                // to its case row, so one case's events may be interleaved with others. For
                // example, A,B,A makes two cases, with A holding rows 0 and 2. Sizing the
                // dictionary to the distinct count (at least 16) means it does not need to grow.
                caseLookup = new Dictionary<string, SuperCaseRow>( Math.Max( 16, distinctCaseCount ), StringComparer.Ordinal );

                for ( int i = 0; i < rowCount; i++ )
                {
                    long tw0 = caseColDispatchProfile ? Stopwatch.GetTimestamp() : 0;
                    string caseId = caseIdData[ i ] ?? string.Empty;
                    if ( !caseLookup.TryGetValue( caseId, out SuperCaseRow? theCase ) )
                    {
                        // A new case row is allocated the first time an id appears. Its case
                        // attributes are applied from row i, the row of that first appearance, so
                        // case-attribute cells in later rows of the same case are not read.
                        theCase = superLog.GetNextCase();
                        if ( splitForCache )
                            caseIdIndexSplit![ theCase.RowIndex ] = caseIdStringCache.FindIndexOrAdd( caseId );
                        else
                            theCase.SetValue( caseIdColumnName, caseId );
                        foreach ( var applier in caseAppliersArr )
                            applier.ApplyToCase( theCase, i );
                        caseLookup[ caseId ] = theCase;
                        if ( eventsPerCase != null && caseIdx < eventsPerCase.Length )
                            theCase.EnsureEventCapacity( eventsPerCase[ caseIdx ] );
                        caseIdx++;
                    }
                    long tw1 = caseColDispatchProfile ? Stopwatch.GetTimestamp() : 0;

                    SuperEventRow eventRow;
                    // On the direct path the event row takes the next event-table index, and the
                    // case's internal id is written into the InternalCaseId array. Otherwise the
                    // row comes from GetNextEventRowForACase.
                    if ( internalCaseIdDirect )
                    {
                        int eventRowIdx = superLog.EventTable.GetNextRowIndex();
                        eventRow = new SuperEventRow( superLog.EventTable, eventRowIdx, theCase );
                        internalCaseIdIndex![ eventRowIdx ] = theCase.InternalCaseId;
                    }
                    else
                    {
                        eventRow = superLog.GetNextEventRowForACase( theCase );
                    }
                    long tw2 = caseColDispatchProfile ? Stopwatch.GetTimestamp() : 0;

                    // eventRows[i] always holds the row created for parquet row i, so the array
                    // passed to FinishTables keeps file order on both paths.
                    eventRows[ i ] = eventRow;
                    if ( caseColDispatchProfile )
                    {
                        perfTicksSumCaseDispatch += tw1 - tw0;
                        perfTicksSumEventRowCreate += tw2 - tw1;
                    }
                }
            }

            if ( caseColDispatchProfile )
            {
                // Multiplies before dividing by Stopwatch.Frequency to keep precision. For
                // example, 30,000,000 ticks at 10,000,000 ticks per second give 3,000 ms.
                long millisecondsPerSecond = 1000L;
                ProfileSink!( "build_super_log:populate_rows:case_dispatch", perfTicksSumCaseDispatch * millisecondsPerSecond / System.Diagnostics.Stopwatch.Frequency );
                ProfileSink!( "build_super_log:populate_rows:event_row_create", perfTicksSumEventRowCreate * millisecondsPerSecond / System.Diagnostics.Stopwatch.Frequency );
            }

            EmitProfile( buildSw, "build_super_log:populate_rows" );

            // Whole-table bulk-apply for every event-side column.
            foreach ( var applier in eventAppliersArr )
            {
                // Event columns are written by table row index 0 to rowCount - 1 straight from the
                // source arrays, so table row j receives parquet row j's values.
                applier.BulkApplyEventColumn( superLog.EventTable, rowCount );
            }

            EmitProfile( buildSw, "build_super_log:bulk_apply_events" );

            // The case list is taken from casesArr in run order, or else from the dictionary's
            // values.
            SuperCaseRow[] caseList;
            if ( casesArr != null )
            {
                caseList = casesArr;
            }
            else
            {
                caseList = new SuperCaseRow[ caseLookup!.Count ];
                caseLookup.Values.CopyTo( caseList, 0 );
            }

            // Forward FinishTables' own phase timings to ProfileSink for the
            // duration of the call.
            Action<string, long>? previousPhaseSink = SuperLog.PhaseProfileSink;
            // The static sink is swapped for the length of the call and restored in finally, even
            // if FinishTables throws. Because it is static, it is shared by every SuperLog in the
            // process for that time.
            SuperLog.PhaseProfileSink = ( phase, ms ) => ProfileSink?.Invoke( phase, ms );
            try
            {
                superLog.FinishTables( eventRows, caseList, eventsPreSorted, eventsPreSorted, eventsPreSorted );
            }
            finally
            {
                SuperLog.PhaseProfileSink = previousPhaseSink;
            }

            EmitProfile( buildSw, "build_super_log:finish_tables" );

            return superLog;
        }

        /// <summary>
        /// Per-destination-type column applier. Constructed once per column
        /// at BuildSuperLog setup time, holds a typed reference to the
        /// per-row source array, then dispatches at <see cref="ApplyToCase"/>
        /// (case-side) or <see cref="BulkApplyEventColumn"/> (whole-table).
        /// </summary>
        private abstract class RowApplier
        {
            /// <summary>
            /// ApplyToCase reads the source value at an event row index and writes it to one case
            /// row. BulkApplyEventColumn writes rowCount values into the event table. The nullable
            /// variants skip null cells, leaving the destination default.
            /// </summary>
            public abstract void ApplyToCase( SuperCaseRow row, int sourceIndex );
            public abstract void BulkApplyEventColumn( SuperTable destTable, int rowCount );

            /// <summary>
            /// Intern the value at <paramref name="sourceIndex"/> in the
            /// given <see cref="StringCache"/>. No-op for non-string
            /// appliers (default).
            /// </summary>
            public virtual void PrimeStringCache( Model.Super.StringCache cache, int sourceIndex ) { }

            /// <summary>
            /// Whole-table case-stamp: writes every case row's value for
            /// this column. The default dispatches per case row through
            /// <see cref="ApplyToCase"/>; string appliers write cache
            /// indices directly when the destination column allows it.
            /// </summary>
            public virtual void BulkApplyCaseColumn(
                SuperTable destTable,
                SuperCaseRow[] caseRows,
                int[] caseRowOffsets,
                int totalCases )
            {
                // The default bulk path makes one ApplyToCase call per case, using that case's
                // first event row. For example, offsets [0,2,5] read source rows 0, 2 and 5.
                for ( int c = 0; c < totalCases; c++ )
                {
                    ApplyToCase( caseRows[ c ], caseRowOffsets[ c ] );
                }
            }
        }

        private sealed class StringApplier : RowApplier
        {
            /// <summary>
            /// The source is the column's data array itself, held by reference and only read, never
            /// copied or written.
            /// </summary>
            private readonly string _name;
            private readonly string?[] _src;

            public StringApplier( string name, string?[] src )
            {
                _name = name;
                _src = src;
            }

            /// <summary>
            /// Null cells are skipped, but empty strings are written as values.
            /// </summary>
            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                string? v = _src[ idx ];
                if ( v != null )
                    row.SetValue( _name, v );
            }

            /// <summary>
            /// Interns a non-null value in the cache without writing it to any row.
            /// </summary>
            public override void PrimeStringCache( Model.Super.StringCache cache, int idx )
            {
                string? v = _src[ idx ];
                if ( v != null )
                    cache.FindIndexOrAdd( v );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                // Falls back to the per-row path if the destination column
                // has no string-index array of sufficient size.
                var destColumn = destTable.GetColumnOrNull( _name );
                int[]? destArray = destColumn?.GetStringArray();
                if ( destColumn == null || destArray == null || destArray.Length < rowCount )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        string? v = _src[ j ];
                        if ( v != null )
                            destTable.SetValue( j, _name, v );
                    }
                    return;
                }

                // Direct Index write via StringCache.FindIndexOrAdd.
                var cache = destTable.Log.StringCache;
                // Each cell becomes its StringCache index, with -1 marking null. For example,
                // ["a", null, "a"] yields [i, -1, i] for the single index i that "a" receives.
                var src = _src;
                for ( int j = 0; j < rowCount; j++ )
                {
                    string? v = src[ j ];
                    destArray[ j ] = v == null ? -1 : cache.FindIndexOrAdd( v );
                }
            }

            public override void BulkApplyCaseColumn(
                SuperTable destTable,
                SuperCaseRow[] caseRows,
                int[] caseRowOffsets,
                int totalCases )
            {
                // Per-case Index write via StringCache.FindIndexOrAdd, reading
                // the value from the first event row of each case.
                var destColumn = destTable.GetColumnOrNull( _name );
                int[]? destArray = destColumn?.GetStringArray();
                // Falls back to the base per-case loop when the destination lacks a string-index
                // array with at least one slot per case.
                if ( destColumn == null || destArray == null || destArray.Length < totalCases )
                {
                    base.BulkApplyCaseColumn( destTable, caseRows, caseRowOffsets, totalCases );
                    return;
                }

                var cache = destTable.Log.StringCache;
                string?[] src = _src;
                // destArray is indexed by case number, while the value comes from the case's first
                // event row. For example, case 1 with offset 2 stores the index of src[2] in
                // destArray[1].
                for ( int c = 0; c < totalCases; c++ )
                {
                    int rowOffset = caseRowOffsets[ c ];
                    string? v = src[ rowOffset ];
                    destArray[ c ] = v == null ? -1 : cache.FindIndexOrAdd( v );
                }
            }
        }

        private sealed class Int32Applier : RowApplier
        {
            private readonly string _name;
            private readonly int?[] _src;

            public Int32Applier( string name, int?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                int? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                // The fast path applies only when the column is Int32 and its int?[] array covers
                // every row. It then copies the nullable source across in one Array.Copy, with
                // nulls staying null. Otherwise each non-null cell goes through SetValue.
                var destColumn = destTable.GetColumnOrNull( _name );
                int?[]? destArray = destColumn?.GetIntArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Int32 )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        int? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        private sealed class Int32NonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly int[] _src;

            public Int32NonNullApplier( string name, int[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            /// <summary>
            /// The source has no nulls, so every row receives a value. The fast-path loop widens
            /// each int to int? element by element.
            /// </summary>
            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                int?[]? destArray = destColumn?.GetIntArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Int32 )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Same shape as the Int32 pair, but against the long?[] accessor with an Int64 type check.
        /// Expected order always uses one of these two Int64 appliers.
        /// </summary>
        private sealed class Int64Applier : RowApplier
        {
            private readonly string _name;
            private readonly long?[] _src;

            public Int64Applier( string name, long?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                long? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                long?[]? destArray = destColumn?.GetLongArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Int64 )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        long? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        /// <summary>
        /// Non-nullable long source: every row gets a value, written element by element into the
        /// long?[] array on the fast path.
        /// </summary>
        private sealed class Int64NonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly long[] _src;

            public Int64NonNullApplier( string name, long[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                long?[]? destArray = destColumn?.GetLongArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Int64 )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Float columns use GetSingleArray and need the destination DataType to be Single. The
        /// column was added with the same TypeEnum as this applier, so the check normally passes.
        /// </summary>
        private sealed class SingleApplier : RowApplier
        {
            private readonly string _name;
            private readonly float?[] _src;

            public SingleApplier( string name, float?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                float? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                float?[]? destArray = destColumn?.GetSingleArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Single )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        float? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        /// <summary>
        /// Plain float source: each value is widened into the float?[] destination, so the
        /// destination holds no nulls afterwards.
        /// </summary>
        private sealed class SingleNonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly float[] _src;

            public SingleNonNullApplier( string name, float[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                float?[]? destArray = destColumn?.GetSingleArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Single )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Double columns follow the same fast-path rule: a Double-typed destination whose array
        /// covers rowCount rows receives the nullable source through Array.Copy.
        /// </summary>
        private sealed class DoubleApplier : RowApplier
        {
            private readonly string _name;
            private readonly double?[] _src;

            public DoubleApplier( string name, double?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                double? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                double?[]? destArray = destColumn?.GetDoubleArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Double )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        double? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        /// <summary>
        /// Non-nullable double source: with no nulls to skip, the fallback calls SetValue for every
        /// row.
        /// </summary>
        private sealed class DoubleNonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly double[] _src;

            public DoubleNonNullApplier( string name, double[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                double?[]? destArray = destColumn?.GetDoubleArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Double )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Null boolean cells are copied as null on the fast path and skipped on the fallback path.
        /// Either way, the destination shows no value for those rows.
        /// </summary>
        private sealed class BooleanApplier : RowApplier
        {
            private readonly string _name;
            private readonly bool?[] _src;

            public BooleanApplier( string name, bool?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                bool? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                bool?[]? destArray = destColumn?.GetBooleanArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Boolean )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        bool? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        /// <summary>
        /// Plain bool source: every row receives true or false, with no missing values.
        /// </summary>
        private sealed class BooleanNonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly bool[] _src;

            public BooleanNonNullApplier( string name, bool[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                bool?[]? destArray = destColumn?.GetBooleanArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.Boolean )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Timestamp and start-timestamp columns use this pair when the on-disk data is nullable.
        /// The fast path keeps each DateTime as read, including its Kind.
        /// </summary>
        private sealed class DateTimeApplier : RowApplier
        {
            private readonly string _name;
            private readonly DateTime?[] _src;

            public DateTimeApplier( string name, DateTime?[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                DateTime? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                DateTime?[]? destArray = destColumn?.GetDateTimeArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.DateTime )
                {
                    for ( int j = 0; j < rowCount; j++ )
                    {
                        DateTime? v = _src[ j ];
                        if ( v.HasValue )
                            destTable.SetValue( j, _name, v.Value );
                    }
                    return;
                }
                Array.Copy( _src, 0, destArray, 0, rowCount );
            }
        }

        /// <summary>
        /// Used when the DateTime array has no nullable wrapper. Every row gets a timestamp,
        /// widened to DateTime? on the fast path.
        /// </summary>
        private sealed class DateTimeNonNullApplier : RowApplier
        {
            private readonly string _name;
            private readonly DateTime[] _src;

            public DateTimeNonNullApplier( string name, DateTime[] src )
            {
                _name = name;
                _src = src;
            }

            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                row.SetValue( _name, _src[ idx ] );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                var destColumn = destTable.GetColumnOrNull( _name );
                DateTime?[]? destArray = destColumn?.GetDateTimeArray();
                if ( destArray == null || destArray.Length < rowCount
                     || destColumn!.DataType != TypeEnum.DateTime )
                {
                    for ( int j = 0; j < rowCount; j++ )
                        destTable.SetValue( j, _name, _src[ j ] );
                    return;
                }
                for ( int j = 0; j < rowCount; j++ )
                    destArray[ j ] = _src[ j ];
            }
        }

        /// <summary>
        /// Reader-side applier for columns upgraded to
        /// <see cref="TypeEnum.TimeSpan"/>. Row-by-row: there is no typed
        /// bulk accessor for TimeSpan columns.
        /// </summary>
        private sealed class TimeSpanApplier : RowApplier
        {
            private readonly string _name;
            private readonly TimeSpan?[] _src;

            public TimeSpanApplier( string name, TimeSpan?[] src )
            {
                _name = name;
                _src = src;
            }

            /// <summary>
            /// The value is boxed to object for the case-row SetValue call.
            /// </summary>
            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                TimeSpan? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, (object) v.Value );
            }

            /// <summary>
            /// Writes only non-null rows, one SetValue per row, so empty and unparsable source
            /// cells keep the table default.
            /// </summary>
            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                for ( int j = 0; j < rowCount; j++ )
                {
                    TimeSpan? v = _src[ j ];
                    if ( v.HasValue )
                        destTable.SetValue( j, _name, v.Value );
                }
            }
        }

        /// <summary>
        /// Reader-side applier for columns upgraded to <see cref="TypeEnum.Guid"/>
        /// by <see cref="UpgradeGuidColumnsFromString"/>. Row-by-row to mirror
        /// <see cref="TimeSpanApplier"/>.
        /// </summary>
        private sealed class GuidApplier : RowApplier
        {
            private readonly string _name;
            private readonly Guid?[] _src;

            public GuidApplier( string name, Guid?[] src )
            {
                _name = name;
                _src = src;
            }

            /// <summary>
            /// Same boxing as the TimeSpan applier. A null cell, including one that failed Guid
            /// parsing, leaves the case value unset.
            /// </summary>
            public override void ApplyToCase( SuperCaseRow row, int idx )
            {
                Guid? v = _src[ idx ];
                if ( v.HasValue )
                    row.SetValue( _name, (object) v.Value );
            }

            public override void BulkApplyEventColumn( SuperTable destTable, int rowCount )
            {
                for ( int j = 0; j < rowCount; j++ )
                {
                    Guid? v = _src[ j ];
                    if ( v.HasValue )
                        destTable.SetValue( j, _name, v.Value );
                }
            }
        }

        /// <summary>
        /// Picks the applier from the declared type and the actual array type. A non-nullable array
        /// gets the NonNull variant; anything else is cast to the nullable array type, which throws
        /// InvalidCastException if it is neither. TimeSpan and Guid accept only the nullable arrays
        /// that the upgrade passes produce.
        /// </summary>
        private static RowApplier BuildApplier( string columnName, TypeEnum type, Array source )
        {
            switch ( type )
            {
                case TypeEnum.String:
                    // string?[] and string[] are the same runtime type, so this one check covers
                    // both.
                    if ( source is string[] strings )
                        return new StringApplier( columnName, strings );
                    throw new InvalidCastException(
                        $"Column '{columnName}' parquet type was {source.GetType().Name}; expected string[] or string?[]" );

                case TypeEnum.Int32:
                    if ( source is int[] iNonNull )
                        return new Int32NonNullApplier( columnName, iNonNull );
                    return new Int32Applier( columnName, (int?[]) source );

                case TypeEnum.Int64:
                    if ( source is long[] lNonNull )
                        return new Int64NonNullApplier( columnName, lNonNull );
                    return new Int64Applier( columnName, (long?[]) source );

                case TypeEnum.Single:
                    if ( source is float[] fNonNull )
                        return new SingleNonNullApplier( columnName, fNonNull );
                    return new SingleApplier( columnName, (float?[]) source );

                case TypeEnum.Double:
                    if ( source is double[] dNonNull )
                        return new DoubleNonNullApplier( columnName, dNonNull );
                    return new DoubleApplier( columnName, (double?[]) source );

                case TypeEnum.Boolean:
                    if ( source is bool[] bNonNull )
                        return new BooleanNonNullApplier( columnName, bNonNull );
                    return new BooleanApplier( columnName, (bool?[]) source );

                case TypeEnum.DateTime:
                    if ( source is DateTime[] tNonNull )
                        return new DateTimeNonNullApplier( columnName, tNonNull );
                    return new DateTimeApplier( columnName, (DateTime?[]) source );

                case TypeEnum.TimeSpan:
                    return new TimeSpanApplier( columnName, (TimeSpan?[]) source );

                case TypeEnum.Guid:
                    return new GuidApplier( columnName, (Guid?[]) source );

                default:
                    throw new NotSupportedException(
                        $"Column '{columnName}' has unsupported type {type}" );
            }
        }

        /// <summary>
        /// Reads every metadata key the writer emits and applies it onto the
        /// SuperLog. Missing keys leave the corresponding log defaults in place.
        /// </summary>
        private static void ApplyMetadata( SuperLog log, Dictionary<string, string> meta )
        {
            // Log info and the activity and edge lists come first, then issues, calendar and
            // freeze settings, then the case map, and column settings last. Unlike the earlier
            // metadata readers, these helpers do not catch JsonException, so a malformed blob here
            // makes ReadAsync throw.
            ApplyLogInfo( log, meta );
            ApplyActivityInfoList( log, meta );
            ApplyEdges( log, meta );
            ApplyConformanceIssues( log, meta );
            ApplyWorkingCalendar( log, meta );
            ApplyFreezeTime( log, meta );
            ApplyCaseConformanceMap( log, meta );
            ApplyColumnMetadata( log, meta );

            // Conformance data only needs recalculating when the issue table
            // actually has rows.
            if ( log.ConformanceIssueTable.RowCount > 0 )
            {
                log.RecalculateConformanceData();
            }
        }

        /// <summary>
        /// Rebuilds <see cref="SuperColumn.ColumnType"/>,
        /// <see cref="SuperColumn.DisplayFormat"/> and the other column
        /// settings on every case- and event-table column from the
        /// <c>valdetor.column_types</c> metadata blob the writer emits.
        /// Entries naming unknown columns are skipped.
        /// </summary>
        private static void ApplyColumnMetadata( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.column_types", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            JsonElement root = doc.RootElement;

            // Columns are looked up by runtime name, so an entry naming a column that was suffixed
            // during the split finds no column and is skipped.
            ApplyColumnsToTable( log.CaseTable, root, "case_columns" );
            ApplyColumnsToTable( log.EventTable, root, "event_columns" );
        }

        /// <summary>
        /// Each property is applied only when it is present with the right JSON kind, so an entry
        /// can update just hidden and leave the rest alone. Integer codes are cast straight to
        /// SuperColumnType and DisplayFormatEnum, so the numbers must match this build's enum
        /// values.
        /// </summary>
        private static void ApplyColumnsToTable( SuperTable table, JsonElement root, string sectionName )
        {
            if ( !root.TryGetProperty( sectionName, out JsonElement arr ) || arr.ValueKind != JsonValueKind.Array )
                return;

            foreach ( JsonElement entry in arr.EnumerateArray() )
            {
                string? name = ReadString( entry, "name" );
                if ( string.IsNullOrEmpty( name ) )
                    continue;

                SuperColumn? column = table.GetColumnOrNull( name );
                if ( column == null )
                    continue;

                int? colTypeRaw = ReadInt32( entry, "column_type" );
                if ( colTypeRaw.HasValue )
                    column.ColumnType = (SuperColumnType) colTypeRaw.Value;

                int? displayRaw = ReadInt32( entry, "display_format" );
                if ( displayRaw.HasValue )
                    column.DisplayFormat = (DisplayFormatEnum) displayRaw.Value;

                string? description = ReadString( entry, "description" );
                // A present but empty description or display name still overwrites the current
                // value. Only a missing or non-string property is ignored.
                if ( description != null )
                    column.Description = description;

                string? displayName = ReadString( entry, "display_name" );
                if ( displayName != null )
                    column.DisplayName = displayName;

                bool? hidden = ReadBool( entry, "hidden" );
                if ( hidden.HasValue )
                    column.Hidden = hidden.Value;

                // The derived lists replace the existing arrays wholesale, with an empty array
                // when the JSON holds [].
                string[]? derivedColumns = ReadStringArray( entry, "derived_column_names" );
                if ( derivedColumns != null )
                    column.DerivedColumnNames = derivedColumns;

                string[]? derivedActivities = ReadStringArray( entry, "derived_activity_names" );
                if ( derivedActivities != null )
                    column.DerivedActivityNames = derivedActivities;
            }
        }

        /// <summary>
        /// Rehydrates the case-to-issue map from the JSON the writer
        /// captured. Has to run AFTER <see cref="ApplyConformanceIssues"/>
        /// so the issue rows are already present in the issue table.
        /// </summary>
        private static void ApplyCaseConformanceMap( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.case_conformance_map", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            if ( !doc.RootElement.TryGetProperty( "entries", out JsonElement arr )
              || arr.ValueKind != JsonValueKind.Array )
            {
                return;
            }

            // Only attach the issue id to cases that exist — orphan entries
            // (case id missing from the rebuilt CaseView) are silently dropped.
            var caseLookup = new Dictionary<string, SuperCaseRow>( StringComparer.Ordinal );
            // Cases are keyed by CaseIdString. If two cases share a string id, the later one in
            // CaseView order wins.
            foreach ( SuperCaseRow c in log.CaseView.Rows )
                caseLookup[ c.CaseIdString ] = c;

            foreach ( JsonElement entry in arr.EnumerateArray() )
            {
                string? caseId = ReadString( entry, "case_id" );
                // An entry needs both a non-empty case_id and an integer conformance_issue_id. The
                // same pair appearing twice is passed to AddConformanceIssue twice.
                int? issueId = ReadInt32( entry, "conformance_issue_id" );
                if ( string.IsNullOrEmpty( caseId ) || !issueId.HasValue )
                    continue;
                if ( !caseLookup.TryGetValue( caseId, out SuperCaseRow? theCase ) )
                    continue;

                log.AddConformanceIssue( theCase, issueId.Value );
            }
        }

        /// <summary>
        /// Returns null when the property is missing or is not an array. Otherwise it returns only
        /// the string items, so ["a", 3, null, "b"] gives ["a","b"].
        /// </summary>
        private static string[]? ReadStringArray( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement arr ) )
                return null;
            if ( arr.ValueKind != JsonValueKind.Array )
                return null;

            var list = new List<string>();
            foreach ( JsonElement item in arr.EnumerateArray() )
            {
                if ( item.ValueKind == JsonValueKind.String )
                {
                    string? s = item.GetString();
                    if ( s != null )
                        list.Add( s );
                }
            }
            return list.ToArray();
        }

        private static void ApplyLogInfo( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.log_info", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            JsonElement el = doc.RootElement;

            // The ?? pattern keeps the current value when a property is missing or not a string,
            // while an empty string overwrites it. Base currency is the exception: it ignores
            // empty strings too.
            log.ProcessName = ReadString( el, "process_name" ) ?? log.ProcessName;
            log.ProcessDisplayName = ReadString( el, "process_display_name" ) ?? log.ProcessDisplayName;
            log.Industry = ReadString( el, "industry" ) ?? log.Industry;
            log.Description = ReadString( el, "description" ) ?? log.Description;
            log.Notes = ReadString( el, "notes" ) ?? log.Notes;
            log.EtlNotes = ReadString( el, "etl_notes" ) ?? log.EtlNotes;

            string? baseCurrency = ReadString( el, "base_currency" );
            if ( !string.IsNullOrEmpty( baseCurrency ) )
                log.BaseCurrency = baseCurrency;

            log.TimeZoneName = ReadString( el, "time_zone_name" ) ?? log.TimeZoneName;
            // is_local_time must be a JSON boolean; the string "true" is ignored.
            bool? isLocal = ReadBool( el, "is_local_time" );
            if ( isLocal.HasValue )
                log.IsLocalTime = isLocal.Value;

            log.DatasetDisplayName = ReadString( el, "dataset_display_name" ) ?? log.DatasetDisplayName;
            log.DerivedAttributeVersion = ReadString( el, "derived_attribute_version" ) ?? log.DerivedAttributeVersion;

            int? processVer = ReadInt32( el, "process_attribute_version" );
            if ( processVer.HasValue ) log.ProcessAttributeVersion = processVer.Value;

            int? engineVer = ReadInt32( el, "engine_attribute_version" );
            if ( engineVer.HasValue ) log.EngineAttributeVersion = engineVer.Value;

            log.TransformerFilename = ReadString( el, "transformer_filename" ) ?? log.TransformerFilename;
            log.TransformerVersion = ReadString( el, "transformer_version" ) ?? log.TransformerVersion;
        }

        private static void ApplyActivityInfoList( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.activity_info_list", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            if ( !doc.RootElement.TryGetProperty( "activities", out JsonElement arr )
              || arr.ValueKind != JsonValueKind.Array )
            {
                return;
            }

            foreach ( JsonElement el in arr.EnumerateArray() )
            {
                // Reuse the existing entry when the name lines up; otherwise
                // create a fresh entry and add it at the end.
                string? name = ReadString( el, "activity_name" );
                if ( string.IsNullOrEmpty( name ) )
                    continue;

                // FindInfo is called before and after the fields are filled, so an existing entry
                // is updated in place and a new one is added only once. When a name repeats in the
                // JSON, the second entry updates the info added for the first.
                SuperActivityInfo info = log.ActivityInfoList.FindInfo( name ) ?? new SuperActivityInfo( name );

                info.DisplayName = ReadString( el, "display_name" ) ?? info.DisplayName;
                info.Color = ReadString( el, "color" ) ?? info.Color;
                info.Description = ReadString( el, "description" ) ?? info.Description;
                info.EstimatedCost = ReadDouble( el, "estimated_cost" ) ?? info.EstimatedCost;

                // The value is read as TimeSpan ticks of 100 ns each. For example, 36,000,000,000
                // is one hour.
                long? ticks = ReadInt64( el, "estimated_time_ticks" );
                if ( ticks.HasValue )
                    info.EstimatedTime = TimeSpan.FromTicks( ticks.Value );

                info.ExpectedOrder = ReadInt32( el, "expected_order" ) ?? info.ExpectedOrder;

                bool? isDerived = ReadBool( el, "is_derived" );
                if ( isDerived.HasValue )
                    info.IsDerived = isDerived.Value;

                info.ConformanceNotes = ReadString( el, "conformance_notes" ) ?? info.ConformanceNotes;

                int? sev = ReadInt32( el, "conformance_issue_severity" );
                if ( sev.HasValue )
                    info.ConformanceIssueSeverity = (SeverityEnum) sev.Value;

                int? src = ReadInt32( el, "conformance_source" );
                // The source code is cast straight to ConformanceIssueSourceEnum, so stored
                // numbers must match this build's enum values, as for severity above.
                if ( src.HasValue )
                    info.ConformanceSource = (ConformanceIssueSourceEnum) src.Value;

                if ( log.ActivityInfoList.FindInfo( name ) == null )
                    log.ActivityInfoList.AddInfo( info );
            }
        }

        private static void ApplyEdges( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.edges", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            if ( !doc.RootElement.TryGetProperty( "edges", out JsonElement arr )
              || arr.ValueKind != JsonValueKind.Array )
            {
                return;
            }

            foreach ( JsonElement el in arr.EnumerateArray() )
            {
                string? first = ReadString( el, "activity_name_1" );
                string? second = ReadString( el, "activity_name_2" );
                if ( string.IsNullOrEmpty( first ) || string.IsNullOrEmpty( second ) )
                    continue;

                // An edge needs both activity names. A missing color becomes an empty string,
                // while a missing description or notes stays null. Every valid entry is added,
                // with no check here for an existing edge between the same pair.
                var edge = new SuperEdgeInfo( first, second, ReadString( el, "color" ) ?? "" )
                {
                    Description = ReadString( el, "description" ),
                    ConformanceNotes = ReadString( el, "conformance_notes" ),
                };

                int? sev = ReadInt32( el, "conformance_issue_severity" );
                if ( sev.HasValue )
                    edge.ConformanceIssueSeverity = (SeverityEnum) sev.Value;

                int? src = ReadInt32( el, "conformance_source" );
                if ( src.HasValue )
                    edge.ConformanceSource = (ConformanceIssueSourceEnum) src.Value;

                log.EdgeInfoList.AddEdgeInfo( edge );
            }
        }

        private static void ApplyConformanceIssues( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.conformance_issues", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            if ( !doc.RootElement.TryGetProperty( "issues", out JsonElement arr )
              || arr.ValueKind != JsonValueKind.Array )
            {
                return;
            }

            foreach ( JsonElement el in arr.EnumerateArray() )
            {
                // Defaults when a property is missing: source 1, severity 0, control_flow_issue
                // true and id 0. Each code is cast straight to its enum.
                int source = ReadInt32( el, "source" ) ?? 1;
                int severity = ReadInt32( el, "severity" ) ?? 0;

                var issue = new SuperConformanceIssue(
                    (ConformanceIssueSourceEnum) source,
                    (SeverityEnum) severity,
                    ReadString( el, "rule_name" ),
                    ReadString( el, "rule_group_name" ),
                    ReadString( el, "notes" ) )
                {
                    ControlFlowIssue = ReadBool( el, "control_flow_issue" ) ?? true,
                    ConformanceIssueId = ReadInt32( el, "conformance_issue_id" ) ?? 0,
                };

                // Preserve the writer-assigned issue id so case-to-issue maps
                // keyed on ConformanceIssueId still line up after reload.
                log.ConformanceIssueList.AddPreservingId( issue );
            }
        }

        private static void ApplyWorkingCalendar( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.working_calendar", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            JsonElement el = doc.RootElement;

            // This blob and the freeze-time blob can both set UseWorkingCalendarByDefault. Freeze
            // time is applied later, so its value wins when both are present.
            bool? useByDefault = ReadBool( el, "use_by_default" );
            if ( useByDefault.HasValue )
                log.UseWorkingCalendarByDefault = useByDefault.Value;

            // The calendar object is re-serialised to raw text and deserialised with default
            // JsonSerializer options. Property names must therefore match WorkingCalendar's
            // members under those options, which compare case-sensitively.
            if ( el.TryGetProperty( "calendar", out JsonElement cal ) && cal.ValueKind == JsonValueKind.Object )
            {
                string calRaw = cal.GetRawText();
                log.WorkingCalendar = JsonSerializer.Deserialize<WorkingCalendar>( calRaw );
            }
        }

        private static void ApplyFreezeTime( SuperLog log, Dictionary<string, string> meta )
        {
            if ( !meta.TryGetValue( "valdetor.freeze_time", out string? raw ) || string.IsNullOrEmpty( raw ) )
                return;

            using JsonDocument doc = JsonDocument.Parse( raw );
            JsonElement el = doc.RootElement;

            // A missing or unparsable timestamp keeps the log's current value.
            log.FreezeCurrentDateTime = ReadDateTime( el, "freeze_current_datetime" ) ?? log.FreezeCurrentDateTime;
            log.DataExtractionLastSuccess = ReadDateTime( el, "data_extraction_last_success" ) ?? log.DataExtractionLastSuccess;

            // The integer is cast straight to OrderEventAlgorithmEnum, so stored numbers must
            // match this build's enum values.
            int? order = ReadInt32( el, "order_event_algorithm" );
            if ( order.HasValue )
                log.OrderEventAlgorithm = (OrderEventAlgorithmEnum) order.Value;

            bool? sortOnStart = ReadBool( el, "sort_log_on_start_time" );
            if ( sortOnStart.HasValue )
                log.SortLogOnStartTime = sortOnStart.Value;

            bool? dateOnly = ReadBool( el, "use_date_only_sorting" );
            if ( dateOnly.HasValue )
                log.UseDateOnlySorting = dateOnly.Value;

            bool? wcDefault = ReadBool( el, "use_working_calendar_by_default" );
            if ( wcDefault.HasValue )
                log.UseWorkingCalendarByDefault = wcDefault.Value;
        }

        /// <summary>
        /// Returns null both for a missing property and for a value of another JSON kind, such as a
        /// number where a string is expected, so callers cannot tell the two apart.
        /// </summary>
        private static string? ReadString( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement e ) )
                return null;
            if ( e.ValueKind != JsonValueKind.String )
                return null;
            return e.GetString();
        }

        /// <summary>
        /// Only the JSON literals true and false count; strings such as "true" and the number 1
        /// give null.
        /// </summary>
        private static bool? ReadBool( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement e ) )
                return null;
            return e.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                _ => null,
            };
        }

        /// <summary>
        /// TryGetInt32 rejects fractions and out-of-range values, so 2.5 or 3000000000 give null
        /// rather than an exception.
        /// </summary>
        private static int? ReadInt32( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement e ) )
                return null;
            if ( e.ValueKind != JsonValueKind.Number || !e.TryGetInt32( out int v ) )
                return null;
            return v;
        }

        private static long? ReadInt64( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement e ) )
                return null;
            if ( e.ValueKind != JsonValueKind.Number || !e.TryGetInt64( out long v ) )
                return null;
            return v;
        }

        /// <summary>
        /// Any finite JSON number is accepted, integer or not; a string holding a number gives
        /// null.
        /// </summary>
        private static double? ReadDouble( JsonElement el, string name )
        {
            if ( !el.TryGetProperty( name, out JsonElement e ) )
                return null;
            if ( e.ValueKind != JsonValueKind.Number || !e.TryGetDouble( out double v ) )
                return null;
            return v;
        }

        /// <summary>
        /// Parses with the invariant culture and RoundtripKind, so an ISO string ending in "Z"
        /// comes back as Utc and one without an offset as Unspecified. Unparsable text returns
        /// null.
        /// </summary>
        private static DateTime? ReadDateTime( JsonElement el, string name )
        {
            string? s = ReadString( el, name );
            if ( string.IsNullOrEmpty( s ) )
                return null;
            if ( DateTime.TryParse( s, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out DateTime dt ) )
            {
                return dt;
            }
            return null;
        }

        /// <summary>
        /// Carries the split result through the rename and upgrade passes into BuildSuperLog.
        /// Reserved columns keep separate runtime and physical names, and the two tuple lists are
        /// mutable and rewritten in place by those passes, so this object is state shared between
        /// those calls.
        /// </summary>
        private sealed class ColumnSplit
        {
            public required string CaseIdColumn { get; init; }             // runtime name
            public required string ActivityColumn { get; init; }           // runtime name
            public required string TimestampColumn { get; init; }          // runtime name
            public string? ExpectedOrderColumn { get; init; }              // runtime name
            public string? ResourceColumn { get; init; }                   // runtime name
            public string? StartTimestampColumn { get; init; }             // runtime name

            public required string CaseIdPhysicalColumn { get; init; }     // physical (on-disk) name for columnData dictionary
            public required string ActivityPhysicalColumn { get; init; }   // physical name
            public required string TimestampPhysicalColumn { get; init; }  // physical name
            public string? ExpectedOrderPhysicalColumn { get; init; }      // physical name
            public string? ResourcePhysicalColumn { get; init; }           // physical name
            public string? StartTimestampPhysicalColumn { get; init; }     // physical name

            public required List<(string RuntimeName, string PhysicalName, TypeEnum Type)> EventColumns { get; init; }
            public required List<(string RuntimeName, string PhysicalName, TypeEnum Type)> CaseColumns { get; init; }
        }

        /// <summary>
        /// Descriptor for one performance attribute read from the
        /// <c>valdetor.performance</c> metadata blob: the attribute name and
        /// the activity names it was derived from.
        /// </summary>
        private sealed class PerformanceAttributeInfo
        {
            /// <summary>
            /// Always non-empty, because the parser skips pairs without a name.
            /// </summary>
            public required string AttributeName { get; init; }
            // May be empty (length 0) when the writer captured no activity mapping.
            public string[] DerivedActivityNames { get; init; } = Array.Empty<string>();
        }
    }
}
