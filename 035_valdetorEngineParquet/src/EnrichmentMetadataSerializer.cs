/*
 * Turns an engine log's settings, tables and enrichment operators into compact single-line JSON
 * strings, one self-contained document per kind of metadata. Each public method builds a
 * JsonObject tree that starts with schema_version 1, usually adds a count beside its list, and
 * renders it through the shared WriteOptions. The enrichment-based methods walk notebooks and then
 * blocks through two private finders that skip disabled blocks: one keeps the last match and the
 * other keeps every match in order. Several methods return null when they have nothing to write,
 * so callers can skip that entry. Some log-based methods throw on a null log, while the
 * enrichment-based methods and the two rename-aware column scanners return null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Enrichment.Operators.Misc;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Parquet;

/// <summary>
/// Stateless and static: the read-only WriteOptions is the only shared state, so the methods can be
/// called in any order and any number of times.
/// </summary>
public static class EnrichmentMetadataSerializer
    {
        // Compact JSON: single line, with nulls omitted to save bytes in the parquet key/value slot.
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            WriteIndented = false,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        };

        // --------------------------------------------------------------
        // Engine log-level metadata. Replaces LogInfo.txt.
        public static string SerializeLogInfo(SuperLog log)
        {
            // A null log throws here instead of returning null, so every non-throwing call returns
            // a JSON string.
            ArgumentNullException.ThrowIfNull(log);

            // Every log field is copied as-is. The only computed entry is the optional LLM text
            // added below, so this document is produced even when the log's fields are empty.
            var root = new JsonObject
            {
                ["schema_version"] = 1,
                ["process_name"] = log.ProcessName,
                ["process_display_name"] = log.ProcessDisplayName,
                ["industry"] = log.Industry,
                ["description"] = log.Description,
                ["notes"] = log.Notes,
                ["etl_notes"] = log.EtlNotes,
                ["base_currency"] = log.BaseCurrency,
                ["time_zone_name"] = log.TimeZoneName,
                ["is_local_time"] = log.IsLocalTime,
                ["dataset_display_name"] = log.DatasetDisplayName,
                ["derived_attribute_version"] = log.DerivedAttributeVersion,
                ["process_attribute_version"] = log.ProcessAttributeVersion,
                ["engine_attribute_version"] = log.EngineAttributeVersion,
                ["transformer_filename"] = log.TransformerFilename,
                ["transformer_version"] = log.TransformerVersion,
            };

            // We capture the LLM instructions' text value if available.
            if (log.LlmInstructions != null)
            {
                // Only the ToString text of the instructions object is kept, not its structure.
                // When the object is null, the key is never added.
                root["llm_instructions_text"] = log.LlmInstructions.ToString();
            }

            // WriteIndented is false, so the whole document comes out as one line.
            return root.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // List of activity info entries (one per activity in ActivityInfoList). Replaces ActivityInfo.txt.
        public static string SerializeActivityInfoList(SuperLog log)
        {
            // Throws on a null log, matching SerializeLogInfo.
            ArgumentNullException.ThrowIfNull(log);

            var arr = new JsonArray();
            // Entries keep the order returned by GetList, and each one becomes one object in the
            // array.
            foreach (var ai in log.ActivityInfoList.GetList())
            {
                var obj = new JsonObject
                {
                    ["activity_name"] = ai.ActivityName,
                    ["display_name"] = ai.DisplayName,
                    ["color"] = ai.Color,
                    ["description"] = ai.Description,
                    ["estimated_cost"] = ai.EstimatedCost,
                    // TimeSpan -> Ticks (long). Null preserved.
                    ["estimated_time_ticks"] = ai.EstimatedTime?.Ticks,
                    ["expected_order"] = ai.ExpectedOrder,
                    ["is_derived"] = ai.IsDerived,
                    ["conformance_notes"] = ai.ConformanceNotes,
                    // Enums stored as ints so the reader can reconstruct without a string-parse table.
                    ["conformance_issue_severity"] = ai.ConformanceIssueSeverity.HasValue
                        ? (int)ai.ConformanceIssueSeverity.Value
                        : (int?)null,
                    ["conformance_source"] = ai.ConformanceSource.HasValue
                        ? (int)ai.ConformanceSource.Value
                        : (int?)null,
                };
                // Appending inside the loop keeps the array index equal to the source list
                // position.
                arr.Add(obj);
            }

            // count is read after the loop, so it always equals the array length. For example, 3
            // activities give count 3, and an empty list gives count 0 with an empty array rather
            // than a null result.
            var root = new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["activities"] = arr,
            };
            return root.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // SetProcessMetadata — last operator wins. Replaces ProcessInfo.txt.
        public static string SerializeProcessInfo(ValdetorEnrichment enrichment)
        {
            // Unlike the log-based methods, a null enrichment returns null instead of throwing.
            if (enrichment == null)
            {
                return null;
            }

            // Enabled blocks are scanned in notebook order and then block order. If two enabled
            // blocks both carry this operator, the later one's values are written and the earlier
            // one's are ignored.
            var op = FindLastOperatorOfType<OperatorSetProcessMetadata>(enrichment);
            if (op == null)
            {
                return null; // No op fired — no sidecar emitted.
            }

            // Only the operator's own fields are written, so this document has no currency, time
            // zone or version keys, unlike SerializeLogInfo.
            return new JsonObject
            {
                ["schema_version"] = 1,
                ["process_name"] = op.ProcessName,
                ["process_display_name"] = op.ProcessDisplayName,
                ["industry"] = op.Industry,
                ["description"] = op.Description,
                ["notes"] = op.Notes,
                ["etl_notes"] = op.EtlNotes,
                ["llm_instructions_text"] = op.LlmInstructionsText,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // SetActivityInformation — last operator wins. Replaces ActivityCosts.txt.
        public static string SerializeActivityCosts(ValdetorEnrichment enrichment)
        {
            if (enrichment == null)
            {
                return null;
            }

            // Same last-wins rule. The entries of earlier operators of this type are dropped, not
            // merged with the last one's.
            var op = FindLastOperatorOfType<OperatorSetActivityInformation>(enrichment);
            if (op == null)
            {
                return null;
            }

            var arr = new JsonArray();
            // No casts or conversions are applied here, so each entry member already holds a
            // JSON-ready value. EstimatedTimeTicks is stored as ticks, unlike the TimeSpan
            // converted in SerializeActivityInfoList.
            foreach (var e in op.Entries)
            {
                arr.Add(new JsonObject
                {
                    ["activity_name"] = e.ActivityName,
                    ["estimated_cost"] = e.EstimatedCost,
                    ["estimated_time_ticks"] = e.EstimatedTimeTicks,
                    ["expected_order"] = e.ExpectedOrder,
                    ["display_name"] = e.DisplayName,
                    ["color"] = e.Color,
                    ["description"] = e.Description,
                    ["is_derived"] = e.IsDerived,
                    ["conformance_issue_severity"] = e.ConformanceIssueSeverity,
                    ["conformance_source"] = e.ConformanceSource,
                    ["conformance_notes"] = e.ConformanceNotes,
                });
            }

            // The list is named entries here rather than activities, although each item carries
            // similar keys.
            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["entries"] = arr,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // OperatorDurationBetweenActivities — ALL operators preserved. Replaces Performance.txt.
        public static string SerializePerformance(ValdetorEnrichment enrichment)
        {
            if (enrichment == null)
            {
                return null;
            }

            // Every enabled operator of this type is kept, in notebook order and then block order,
            // so each one yields its own pair record.
            var ops = FindAllOperatorsOfType<OperatorDurationBetweenActivities>(enrichment);
            // No enabled duration operator means no document at all, not an empty pairs list.
            if (ops.Count == 0)
            {
                return null;
            }

            var arr = new JsonArray();
            foreach (var op in ops)
            {
                // The FirstOrLast selectors are cast to their int values, so the reader has to map
                // the numbers back onto the same enum.
                var p = new JsonObject
                {
                    ["first_activity_name"] = op.FirstActivityName,
                    ["first_activity_first_or_last"] = (int)op.FirstActivityFirstOrLast,
                    ["second_activity_name"] = op.SecondActivityName,
                    ["second_activity_first_or_last"] = (int)op.SecondActivityFirstOrLast,
                    ["new_attribute_name"] = op.NewAttributeName,
                    ["use_multiple_activities"] = op.UseMultipleActivities,
                    ["use_working_calendar"] = op.UseWorkingCalendar,
                };
                // Multi-activity list fields are only emitted when not null, so single-activity ops
                // continue to round-trip the existing shape byte-for-byte.
                if (op.FirstActivityNames != null)
                {
                    // Names are copied one by one in their original order. A non-null but empty
                    // list still produces the key with an empty array; only null leaves the key
                    // out.
                    var amin = new JsonArray();
                    foreach (var n in op.FirstActivityNames) amin.Add(n);
                    p["first_activity_names"] = amin;
                }
                if (op.SecondActivityNames != null)
                {
                    // Same rule as the first list, applied to the second activity names.
                    var amax = new JsonArray();
                    foreach (var n in op.SecondActivityNames) amax.Add(n);
                    p["second_activity_names"] = amax;
                }
                // Pairs keep the order of the operator list, so position N matches the Nth enabled
                // operator found.
                arr.Add(p);
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["pairs"] = arr,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Reconstruct "Performance.txt" from the in-memory Case table's boolean derived attributes
        // when no resolved enrichment is in scope. Each derived bool column gives back one record,
        // carrying its first and second activity names from DerivedActivityNames when present.
        public static string SerializePerformanceFromLogColumns(
            SuperLog log,
            System.Collections.Generic.IReadOnlyDictionary<string, string> passthroughRenames = null)
        {
            // A null log returns null here instead of throwing, unlike SerializeLogInfo and
            // SerializeEdges.
            if (log == null)
            {
                return null;
            }

            var pairs = new JsonArray();
            // Only case-table columns are scanned; event-table columns never produce a pair.
            foreach (var col in log.CaseTable.ColumnList)
            {
                // A column needs both checks to pass, boolean and derived. A derived column of any
                // other type, or a boolean source column, is skipped.
                if (col.DataType != valdetor.Engine.Model.TypeEnum.Boolean)
                {
                    continue;
                }
                if (col.ColumnType != valdetor.Engine.Model.SuperColumnType.Derived)
                {
                    continue;
                }
                // Columns with a null or empty name are skipped, because new_attribute_name has to
                // identify the column.
                var attrName = col.GetColumnName();
                if (string.IsNullOrEmpty(attrName))
                {
                    continue;
                }

                // Apply passthrough rename: build the new shape directly with the remapped name.
                if (passthroughRenames != null && passthroughRenames.TryGetValue(attrName!, out var remapped))
                {
                    // The rename is looked up once by the original name and is not chained. For
                    // example, with renames {"LateFlag": "IsLate"}, a column LateFlag is written
                    // as IsLate, and a further entry keyed IsLate is not applied.
                    attrName = remapped;
                }

                // The rebuilt record holds only the attribute name and, when known, the activity
                // names. The FirstOrLast, multiple-activity and calendar flags written by
                // SerializePerformance are absent.
                var obj = new JsonObject
                {
                    ["new_attribute_name"] = attrName,
                };
                var activityNames = col.DerivedActivityNames;
                if (activityNames != null)
                {
                    // Only the first two slots are used, and an empty slot is left out. For
                    // example, ["A", ""] gives only first_activity_name "A", ["", "B"] gives only
                    // second_activity_name "B", and a third element is ignored.
                    if (activityNames.Length >= 1 && !string.IsNullOrEmpty(activityNames[0])) obj["first_activity_name"] = activityNames[0];
                    if (activityNames.Length >= 2 && !string.IsNullOrEmpty(activityNames[1])) obj["second_activity_name"] = activityNames[1];
                }
                pairs.Add(obj);
            }

            // When no column qualifies, the method returns null rather than an empty pairs list.
            if (pairs.Count == 0)
            {
                return null;
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = pairs.Count,
                ["pairs"] = pairs,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Tag GUID-typed case-table and event-table columns by name, so the reader can convert
        // these names' non-null string values back to parsed Guid.
        public static string SerializeGuidColumnsFromLog(
            SuperLog log,
            System.Collections.Generic.IReadOnlyDictionary<string, string> passthroughRenames = null)
        {
            if (log == null)
            {
                return null;
            }

            var names = new JsonArray();
            // Case-table names are appended before event-table names, into the same array. A name
            // that appears in both tables is listed twice, because nothing removes duplicates.
            CollectGuidColumnNames(log.CaseTable.ColumnList, names, passthroughRenames);
            CollectGuidColumnNames(log.EventTable.ColumnList, names, passthroughRenames);

            if (names.Count == 0)
            {
                // When neither table has a usable Guid column, no document is produced.
                return null;
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = names.Count,
                ["names"] = names,
            }.ToJsonString(WriteOptions);
        }

        /// <summary>
        /// Appends to the caller's array rather than returning a new one, which lets the two tables
        /// share one list. Only named Guid columns are added, and the passthrough rename is applied
        /// before a name is added.
        /// </summary>
        private static void CollectGuidColumnNames(
            IEnumerable<SuperColumn> columns,
            JsonArray sink,
            IReadOnlyDictionary<string, string> passthroughRenames)
        {
            foreach (var col in columns)
            {
                if (col.DataType != valdetor.Engine.Model.TypeEnum.Guid)
                {
                    continue;
                }
                var name = col.GetColumnName();
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (passthroughRenames != null && passthroughRenames.TryGetValue(name!, out var remapped))
                {
                    name = remapped;
                }
                // Each name is stored as a JSON string value under its renamed form when a rename
                // matched.
                sink.Add(JsonValue.Create(name));
            }
        }

        // --------------------------------------------------------------
        // Enrichment block tree (notebooks > blocks). Replaces EnrichmentTree.json.
        // Per-block operator_settings is preserved as a nested JSON object when parseable;
        // falls back to the raw string when parsing fails so the operator can still be restored.
        public static string SerializeEnrichmentTree(ValdetorEnrichment enrichment)
        {
            // A null enrichment returns null. An enrichment with no notebooks still yields a
            // document with notebook_count 0.
            if (enrichment == null)
            {
                return null;
            }

            var notebooks = new JsonArray();
            // Every notebook is written, even one whose Blocks is null; such a notebook gets an
            // empty blocks array.
            foreach (var notebook in enrichment.NotebookList)
            {
                var blocks = new JsonArray();
                if (notebook.Blocks != null)
                {
                    // Disabled blocks are included here with their is_disabled flag, unlike the
                    // operator finders, which skip them.
                    foreach (var block in notebook.Blocks)
                    {
                        // The operator name falls back to the runtime operator's own name when the
                        // block's field is null. A DateCreated equal to default(DateTime) is
                        // written as null, and other dates use the invariant round-trip "o"
                        // format.
                        var blockObj = new JsonObject
                        {
                            ["enrichment_block_id"] = block.EnrichmentBlockId?.ToString(),
                            ["title"] = block.Title,
                            ["description"] = block.Description,
                            ["operator_name"] = block.OperatorName ?? block.Operator?.OperatorName,
                            ["operator_type"] = block.OperatorType,
                            ["order"] = block.Order,
                            ["is_disabled"] = block.IsDisabled,
                            ["date_created"] = block.DateCreated == default ? null : block.DateCreated.ToString("o", CultureInfo.InvariantCulture),
                            ["date_modified"] = block.DateModified?.ToString("o", CultureInfo.InvariantCulture),
                        };

                        // Operator settings: prefer the runtime operator's serialized form over the
                        // raw string field. Emit as nested JSON when parseable; keep as raw string otherwise.
                        if (block.Operator != null)
                        {
                            // Any exception from the operator is absorbed, so one failing block
                            // cannot stop the whole tree from being written.
                            var opSettingsRaw = SafeSaveSettings(block.Operator);
                            // When saving fails or returns null, this block gets neither
                            // operator_settings nor operator_settings_raw. The else branch below,
                            // which reads block.OperatorSettings, is not reached once a runtime
                            // operator exists.
                            if (opSettingsRaw != null)
                            {
                                try
                                {
                                    // JsonNode.Parse throws JsonException on malformed text, which
                                    // routes the text to the raw key instead. Each block therefore
                                    // carries at most one of the two settings keys.
                                    blockObj["operator_settings"] = JsonNode.Parse(opSettingsRaw);
                                }
                                catch (JsonException)
                                {
                                    blockObj["operator_settings_raw"] = opSettingsRaw;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(block.OperatorSettings))
                        {
                            // This branch is reached only when the block has no runtime operator
                            // and a non-empty stored settings string.
                            try
                            {
                                blockObj["operator_settings"] = JsonNode.Parse(block.OperatorSettings);
                            }
                            catch (JsonException)
                            {
                                blockObj["operator_settings_raw"] = block.OperatorSettings;
                            }
                        }

                        blocks.Add(blockObj);
                    }
                }

                // Each notebook's blocks array is attached here after the block loop, so block
                // order follows the order of notebook.Blocks.
                notebooks.Add(new JsonObject
                {
                    ["enrichment_notebook_id"] = notebook.EnrichmentNotebookId.ToString(),
                    ["name"] = notebook.Name,
                    ["description"] = notebook.Description,
                    ["notebook_type"] = notebook.NotebookType,
                    ["notebook_order"] = notebook.NotebookOrder,
                    ["engine_generated"] = notebook.EngineGenerated,
                    ["derived_attribute_version"] = notebook.DerivedAttributeVersion,
                    ["date_created"] = notebook.DateCreated == default ? null : notebook.DateCreated.ToString("o", CultureInfo.InvariantCulture),
                    ["date_modified"] = notebook.DateModified?.ToString("o", CultureInfo.InvariantCulture),
                    ["blocks"] = blocks,
                });
            }

            // The top-level counter is named notebook_count, not count, and it counts notebooks
            // only, not blocks.
            return new JsonObject
            {
                ["schema_version"] = 1,
                ["notebook_count"] = notebooks.Count,
                ["notebooks"] = notebooks,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Dependent activity edges. ActivityName1/2 + per-edge metadata so the colored conformance
        // overlay can be reconstructed without re-running dependency discovery.
        public static string SerializeEdges(SuperLog log)
        {
            // A null log throws, but a null edge list on a valid log returns null.
            ArgumentNullException.ThrowIfNull(log);
            if (log.EdgeInfoList == null)
            {
                return null;
            }
            var edges = log.EdgeInfoList.GetList();
            // An empty edge list also returns null, so an empty edges array is never written.
            if (edges.Count == 0)
            {
                return null;
            }

            var arr = new JsonArray();
            foreach (var e in edges)
            {
                // Nullable severity and source become their int value or null, the same encoding
                // SerializeActivityInfoList uses.
                arr.Add(new JsonObject
                {
                    ["activity_name_1"] = e.ActivityName1,
                    ["activity_name_2"] = e.ActivityName2,
                    ["color"] = e.Color,
                    ["description"] = e.Description,
                    ["conformance_issue_severity"] = e.ConformanceIssueSeverity.HasValue
                        ? (int)e.ConformanceIssueSeverity.Value : (int?)null,
                    ["conformance_source"] = e.ConformanceSource.HasValue
                        ? (int)e.ConformanceSource.Value : (int?)null,
                    ["conformance_notes"] = e.ConformanceNotes,
                });
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["edges"] = arr,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Conformance issue rule lookup. Each entry describes the rule that flagged it, severity,
        // and the source. Reconstructs the SuperConformanceIssueList.
        public static string SerializeConformanceIssues(SuperLog log)
        {
            // Same contract as SerializeEdges: a null log throws, while a missing or empty issue
            // list returns null.
            ArgumentNullException.ThrowIfNull(log);
            if (log.ConformanceIssueList == null)
            {
                return null;
            }
            // GetAll is copied into a List so it can be counted before the array is built.
            var issues = new List<SuperConformanceIssue>(log.ConformanceIssueList.GetAll());
            if (issues.Count == 0)
            {
                return null;
            }

            var arr = new JsonArray();
            foreach (var i in issues)
            {
                // Source and Severity are cast directly without a HasValue check, so every issue
                // always carries both numeric keys.
                arr.Add(new JsonObject
                {
                    ["conformance_issue_id"] = i.ConformanceIssueId,
                    ["source"] = (int)i.Source,
                    ["severity"] = (int)i.Severity,
                    ["rule_name"] = i.RuleName,
                    ["rule_group_name"] = i.RuleGroupName,
                    ["notes"] = i.Notes,
                    ["control_flow_issue"] = i.ControlFlowIssue,
                });
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["issues"] = arr,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // WorkingCalendar serialized inline, together with the log's use-by-default flag.
        public static string SerializeWorkingCalendar(SuperLog log)
        {
            // Throws on a null log; a log without a calendar returns null.
            ArgumentNullException.ThrowIfNull(log);
            if (log.WorkingCalendar == null)
            {
                return null;
            }
            // The calendar is serialized directly with System.Text.Json's default options.
            var inner = JsonSerializer.SerializeToNode(log.WorkingCalendar);
            // The calendar is embedded as a node, so it stays a nested object rather than an
            // escaped string inside the wrapper.
            return new JsonObject
            {
                ["schema_version"] = 1,
                ["use_by_default"] = log.UseWorkingCalendarByDefault,
                ["calendar"] = inner,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Per-log timing / ordering settings. Replaces FreezeTime.txt + UseDateOnlySorting + OrderEventAlgorithm.
        public static string SerializeFreezeTime(SuperLog log)
        {
            // Throws on a null log, and otherwise always returns a document, because every field
            // here is written even when null.
            ArgumentNullException.ThrowIfNull(log);
            // The nullable timestamps become round-trip "o" strings or null, and
            // OrderEventAlgorithm is stored as its int value.
            var root = new JsonObject
            {
                ["schema_version"] = 1,
                ["freeze_current_datetime"] = log.FreezeCurrentDateTime?.ToString("o", CultureInfo.InvariantCulture),
                ["data_extraction_last_success"] = log.DataExtractionLastSuccess?.ToString("o", CultureInfo.InvariantCulture),
                ["order_event_algorithm"] = (int)log.OrderEventAlgorithm,
                ["sort_log_on_start_time"] = log.SortLogOnStartTime,
                ["use_date_only_sorting"] = log.UseDateOnlySorting,
                ["use_working_calendar_by_default"] = log.UseWorkingCalendarByDefault,
            };
            return root.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Build the JSON the reader needs to restore case-table and event-table column names
        // that don't follow the legacy column-name conventions. Columns playing a canonical role
        // (CaseId, ActivityName, ActivityTime, Resource, ActivityStartTime, ExpectedOrder)
        // are written under that role's name.
        //
        // System columns (InternalCaseId, InternalEventIndex) are left out of the event columns.
        public static string SerializeColumnMetadata(
            SuperLog log,
            System.Collections.Generic.IReadOnlyDictionary<string, string> passthroughRenames = null)
        {
            // Throws on a null log. Both column arrays are always written, even when they are
            // empty.
            ArgumentNullException.ThrowIfNull(log);

            // Name → canonical-role map for both tables. Passthrough map is applied last so it
            // overrides any canonical entry that happens to share the original name.
            var caseRoleMap = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);
            // CaseId is the only canonical role on the case table. An empty CaseIdColumnName
            // leaves the map empty before the renames are applied.
            if (!string.IsNullOrEmpty(log.CaseTable.CaseIdColumnName))
            {
                caseRoleMap[log.CaseTable.CaseIdColumnName] = "CaseId";
            }

            var eventRoleMap = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);
            // If two roles name the same column, the later assignment replaces the earlier. For
            // example, when TimeColumnName and StartTimeColumnName are both "Timestamp", that
            // column is written as ActivityStartTime.
            if (!string.IsNullOrEmpty(log.EventTable.ActivityColumnName))
            {
                eventRoleMap[log.EventTable.ActivityColumnName] = "ActivityName";
            }
            if (!string.IsNullOrEmpty(log.EventTable.TimeColumnName))
            {
                eventRoleMap[log.EventTable.TimeColumnName] = "ActivityTime";
            }
            if (!string.IsNullOrEmpty(log.EventTable.ResourceColumnName))
            {
                eventRoleMap[log.EventTable.ResourceColumnName] = "Resource";
            }
            if (!string.IsNullOrEmpty(log.EventTable.StartTimeColumnName))
            {
                eventRoleMap[log.EventTable.StartTimeColumnName] = "ActivityStartTime";
            }
            if (!string.IsNullOrEmpty(log.EventTable.ExpectedOrderColumnName))
            {
                eventRoleMap[log.EventTable.ExpectedOrderColumnName] = "ExpectedOrder";
            }

            // Apply passthrough renames last, to both tables.
            if (passthroughRenames != null)
            {
                // Each rename goes into both maps, whichever table holds the column, and replaces
                // any canonical role under the same key. For example, with CaseIdColumnName
                // "OrderNo" and renames {"OrderNo": "Order"}, the entry name becomes "Order", not
                // "CaseId".
                foreach (var kv in passthroughRenames)
                {
                    caseRoleMap[kv.Key] = kv.Value;
                    eventRoleMap[kv.Key] = kv.Value;
                }
            }

            // System columns the engine writes itself; we never round-trip them through metadata.
            var systemColumnNames = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
            {
                "InternalCaseId",
                "InternalEventIndex",
            };

            // The case table gets no system filter, so only the event table drops InternalCaseId
            // and InternalEventIndex.
            var caseCols = BuildColumnArray(log.CaseTable.ColumnList, caseRoleMap, systemFilter: null);
            // The system-name set is used only here, for the event table.
            var eventCols = BuildColumnArray(log.EventTable.ColumnList, eventRoleMap, systemColumnNames);

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["case_columns"] = caseCols,
                ["event_columns"] = eventCols,
            }.ToJsonString(WriteOptions);
        }

        /// <summary>
        /// Builds one object per stored column, in source order. Calculated, unnamed and filtered
        /// columns are skipped, and a column whose name is a key in roleMap is written under the
        /// mapped value.
        /// </summary>
        private static JsonArray BuildColumnArray(
            System.Collections.Generic.IEnumerable<SuperColumn> columns,
            System.Collections.Generic.Dictionary<string, string> roleMap,
            System.Collections.Generic.HashSet<string> systemFilter)
        {
            var arr = new JsonArray();
            foreach (var col in columns)
            {
                if (col.IsCalculated)
                {
                    continue; // Calculated columns are not written.
                }
                // The ColumnName property is read directly here, rather than GetColumnName as in
                // the Guid and performance scanners.
                var name = col.ColumnName;
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (systemFilter != null && systemFilter.Contains(name))
                {
                    continue; // System columns are filtered here so the reader's reconstruction skips them uniformly.
                }

                // Resolve canonical role. If the column name maps to a role, write that as the entry name;
                // otherwise the original name.
                var entryName = roleMap.TryGetValue(name, out var role) ? role : name;

                // Data type, column type and display format are written as their int enum values,
                // so the reader has to use the same enum numbering.
                var obj = new JsonObject
                {
                    ["name"] = entryName,
                    ["data_type"] = (int)col.DataType,
                    ["column_type"] = (int)col.ColumnType,
                    ["display_format"] = (int)col.DisplayFormat,
                    ["description"] = col.Description,
                    ["display_name"] = col.DisplayName,
                    ["hidden"] = col.Hidden,
                };

                // A null or empty array both leave the key out, so derived_column_names appears
                // only when there is at least one name.
                if (col.DerivedColumnNames != null && col.DerivedColumnNames.Length > 0)
                {
                    var derived = new JsonArray();
                    foreach (var dn in col.DerivedColumnNames)
                    {
                        derived.Add(JsonValue.Create(dn));
                    }
                    obj["derived_column_names"] = derived;
                }
                // Same rule as above for derived_activity_names, which keeps every element, unlike
                // the two-slot read in SerializePerformanceFromLogColumns.
                if (col.DerivedActivityNames != null && col.DerivedActivityNames.Length > 0)
                {
                    var derived = new JsonArray();
                    foreach (var dn in col.DerivedActivityNames)
                    {
                        derived.Add(JsonValue.Create(dn));
                    }
                    obj["derived_activity_names"] = derived;
                }

                // Columns are appended in the order of the source column list.
                arr.Add(obj);
            }
            return arr;
        }

        // --------------------------------------------------------------
        // Per-case → conformance-issue mapping, so conformance cohort filters can be restored.
        //
        // Format: one entry per (case, issue) tuple, read from log.ConformanceIssueTable.
        public static string SerializeCaseConformanceMap(valdetor.Engine.Model.Super.SuperLog log)
        {
            // Throws on a null log; a missing or empty issue table returns null.
            ArgumentNullException.ThrowIfNull(log);
            if (log.ConformanceIssueTable == null)
            {
                return null;
            }
            // RowCount bounds the loop below, so no rows means no document.
            var rowCount = log.ConformanceIssueTable.RowCount;
            if (rowCount == 0)
            {
                return null;
            }

            // Resolve internal_case_id (= case row index) to the case_id string up front so the
            // reader doesn't have to track the internal-id mapping separately.
            var caseIdLookup = new System.Collections.Generic.Dictionary<int, string>();
            // Maps each case row index to its case id string. A repeated RowIndex keeps the last
            // CaseIdString seen.
            foreach (var caseRow in log.CaseView.Rows)
            {
                caseIdLookup[caseRow.RowIndex] = caseRow.CaseIdString;
            }

            var arr = new JsonArray();
            // Rows are read by index, so the output follows the table's row order.
            for (var r = 0; r < rowCount; r++)
            {
                // The table's columns are always named InternalCaseId and ConformanceIssueId.
                var caseIndexObj = log.ConformanceIssueTable.GetValue(r, "InternalCaseId");
                // Both values are read by fixed column name.
                var issueIdObj = log.ConformanceIssueTable.GetValue(r, "ConformanceIssueId");
                // A row missing either value is skipped rather than written half-filled.
                if (caseIndexObj == null || issueIdObj == null)
                {
                    continue;
                }
                // Convert.ToInt32 accepts any boxed numeric type, but it throws on a value that
                // cannot convert or that overflows an int, which stops the whole method.
                var caseIndex = System.Convert.ToInt32(caseIndexObj);
                var issueId = System.Convert.ToInt32(issueIdObj);
                // A case index with no matching case row is dropped. For example, a row
                // (InternalCaseId 4, ConformanceIssueId 2) with case row 4 holding "C-17" becomes
                // {"case_id": "C-17", "conformance_issue_id": 2}.
                if (!caseIdLookup.TryGetValue(caseIndex, out string caseId))
                {
                    continue;
                }
                arr.Add(new JsonObject
                {
                    ["case_id"] = caseId,
                    ["conformance_issue_id"] = issueId,
                });
            }

            // When every row was skipped, the method returns null rather than an empty entries
            // list.
            if (arr.Count == 0)
            {
                return null;
            }

            return new JsonObject
            {
                ["schema_version"] = 1,
                ["count"] = arr.Count,
                ["entries"] = arr,
            }.ToJsonString(WriteOptions);
        }

        // --------------------------------------------------------------
        // Original row counts so the reader can verify reconstruction integrity.
        public static string SerializeRowCounts(int events, int cases)
        {
            // Both numbers are written exactly as passed, with no range check, and a document is
            // always returned.
            return new JsonObject
            {
                ["schema_version"] = 1,
                ["events"] = events,
                ["cases"] = cases,
            }.ToJsonString(WriteOptions);
        }

        // -------------------------------------------------------------- shared helpers

        private static T FindLastOperatorOfType<T>(ValdetorEnrichment enrichment) where T : class, IEnrichmentOperator
        {
            // found is overwritten on every match, so it ends as the last enabled match, or null
            // when there is none.
            T found = null;
            foreach (var notebook in enrichment.NotebookList)
            {
                // A notebook with null Blocks contributes nothing, and the walk goes on to the
                // next notebook.
                if (notebook.Blocks == null)
                {
                    continue;
                }
                foreach (var block in notebook.Blocks)
                {
                    // Disabled blocks are never returned, even when their operator has the
                    // requested type.
                    if (block.IsDisabled)
                    {
                        continue;
                    }
                    // The type test also excludes blocks whose Operator is null.
                    if (block.Operator is T typed)
                    {
                        found = typed;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Same walk as FindLastOperatorOfType, but it collects every enabled match in notebook
        /// order and then block order. When none match, it returns an empty list, never null.
        /// </summary>
        private static List<T> FindAllOperatorsOfType<T>(ValdetorEnrichment enrichment) where T : class, IEnrichmentOperator
        {
            var results = new List<T>();
            foreach (var notebook in enrichment.NotebookList)
            {
                if (notebook.Blocks == null)
                {
                    continue;
                }
                foreach (var block in notebook.Blocks)
                {
                    // Disabled blocks are skipped here exactly as in FindLastOperatorOfType.
                    if (block.IsDisabled)
                    {
                        continue;
                    }
                    if (block.Operator is T typed)
                    {
                        results.Add(typed);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// The bare catch absorbs every exception type and returns null. Null here means either a
        /// failure or a null result from the operator.
        /// </summary>
        private static string SafeSaveSettings(IEnrichmentOperator op)
        {
            try
            {
                // The operator's own string form is returned as-is. SerializeEnrichmentTree
                // decides whether that string parses as JSON.
                return op.SaveSettingsToString();
            }
            catch
            {
                // The block's plain OperatorSettings string remains as the fallback.
                return null;
            }
        }
    }
