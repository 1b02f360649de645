/*
 * Classifies each case of a process log into one of a configured list of categories by asking an
 * AI model, and writes the chosen category and its reason into two string case columns. Execute
 * checks the configured columns, applies the optional filter, then walks the filtered cases. A
 * case found in the block's on-disk cache reuses its stored answer. Otherwise its attributes and
 * events are serialized to JSON and sent through the newer service on the execution settings or,
 * failing that, the log's older chat client. The cache file is keyed by enrichment block id and
 * replaced whenever the settings hash changes, and while the turned-off switch reports true,
 * Execute throws before any of this runs.
 */
using Microsoft.ML.Data;

using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Model.Super;
using valdetor.Llm.Base;
using valdetor.Types;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace valdetor.Engine.Enrichment.Operators.AI
{
    public class EnrichmentLLMPredictor : IEnrichmentOperator
    {
        /// <summary>
        /// These sentences become the text of ValdetorEngineException; NoAiHereSentence is the
        /// fallback when no AI route exists or the service has no model.
        /// </summary>
        public const string NoAiHereSentence = "This AI block needs AI, which this run does not have, so it was not calculated and nothing was charged. Run it from the Enrichment page.";
        public const string CallFailedSentence = "AI could not answer, so this block was not calculated. Try again in a moment.";
        public const string EmptyAnswerSentence = "AI gave an empty answer, so this block was not calculated. Try again in a moment.";
        public const string TurnedOffSentence = "AI classification is turned off, so this block was not calculated and nothing was charged. Remove this block to clear this message.";

        // Switch this to false when you want to restore classification.
        private static bool IsTurnedOff { get { return true; } }

        /// <summary>
        /// Case column that receives the category; the explanation goes to this name plus "_why".
        /// </summary>
        public string NewAttributeName { get; set; }
        public bool IncludePredictionExplanation { get; set; } = true;
        /// <summary>
        /// Case columns whose values are sent as CaseValues; each must be non-empty and exist in
        /// the case table, or Execute throws.
        /// </summary>
        public string[] CaseAttributeColumnList { get; set; } = Array.Empty<string>();
        public string[] EventAttributeColumnList { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Allowed answers, sent inside every case payload and hashed into the cache key.
        /// </summary>
        public string[] Categories { get; set; } = Array.Empty<string>();
        /// <summary>
        /// When not null, it is sent as its own line before the case JSON in the user message.
        /// </summary>
        public string UserPrompt { get; set; } = null;
        /// <summary>
        /// Sent as the system message, or as the instructions argument on the older client; it is
        /// excluded from saved settings but still part of the settings hash.
        /// </summary>
        [JsonIgnore]
        public string LlmInstructions { get; set; } =
            "Analyze the activities and their sequence from the Events array.\r\n" +
            "\r\n" +
            "Use CaseValues and NamedValues for additional context when needed.\r\n" +
            "\r\n" +
            "Match the event sequence and context to the most appropriate business process in Categories.\r\n" +
            "\r\n" +
            "Return a JSON object with:\r\n" +
            "\r\n" +
            "predicted_classification: The best-fitting category (must be from Categories).\r\n" +
            "\r\n" +
            "explanation: A concise reason, referencing specific activities or attributes.\r\n" +
            "\r\n" +
            "Expected output\r\n" +
            "{\r\n" +
            "  \"predicted_classification\": \"Unknown\",\r\n" +
            "  \"explanation\": \"Explain why\"\r\n" +
            "}\r\n";
        /// <summary>
        /// The filter itself is not serialized; it travels as the FilterListSettings text instead.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public string FilterListSettings { get; set; }

        public string OperatorName => "EnrichmentLLMPredictor";

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Checked before validation, so while the switch is on, no columns are added and no
            // cache file or directory is touched.
            if (IsTurnedOff)
            {
                throw new ValdetorEngineException(TurnedOffSentence);
            }

            if (NewAttributeName == null || NewAttributeName == "")
                throw new ValdetorEngineException(OperatorName + " - NewPredictionColumnName is null.");

            foreach (string column in CaseAttributeColumnList)
            {
                if (column == null || column == "")
                    throw new ValdetorEngineException(OperatorName + " - Case attribute is null.");

                if (!log.CaseTable.HasColumn(column))
                    throw new ValdetorEngineException(OperatorName + " - Case attribute " + column + " not found in log.");
            }
            foreach (string column in EventAttributeColumnList)
            {
                if (column == null || column == "")
                    throw new ValdetorEngineException(OperatorName + " - Event attribute is null.");

                if (!log.EventTable.HasColumn(column))
                    throw new ValdetorEngineException(OperatorName + " - Event attribute " + column + " not found in log.");
            }
            // Output columns are added only when missing, so a rerun reuses them; for example
            // NewAttributeName "Process" yields "Process" and "Process_why".
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(NewAttributeName, valdetor.Engine.Model.TypeEnum.String, false, valdetor.Engine.Model.SuperColumnType.Derived, null, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Text);
            }

            // Add companion column for the intrinsic explanation of each prediction.
            var explainColumnName = NewAttributeName + "_why";
            if (!log.CaseTable.HasColumn(explainColumnName))
            {
                log.CaseTable.AddColumnLater(explainColumnName, valdetor.Engine.Model.TypeEnum.String, false, valdetor.Engine.Model.SuperColumnType.Derived, null, null, explainColumnName, valdetor.Engine.Types.DisplayFormatEnum.Text);
            }

            SuperCaseView caseView = log.CaseView;

            // Only cases kept by the filter get values written; the rest keep whatever their
            // output cells held.
            if (FilterList != null)
            {
                caseView = FilterList.Execute(caseView);
            }

            // Load the per-case cache so we don't repeat API calls for unchanged settings/data.
            var cache = LoadCache(executionSettings.ProjectDir, enrichmentBlockId);
            // A hash mismatch discards every cached entry, so changing categories, columns, prompt
            // or instructions forces fresh calls for all cases.
            var settingsHash = GetSettingsHash();
            if (cache.SettingsHash != settingsHash)
            {
                cache = new LLMPredictionCache { SettingsHash = settingsHash };
            }

            bool cacheDirty = false;

            foreach (SuperCaseRow caseRow in caseView.Rows)
            {
                var caseId = caseRow.CaseIdString;

                // A cache hit writes the stored answer and skips building the payload and calling
                // the model.
                if (cache.Entries.TryGetValue(caseId, out var cached))
                {
                    caseRow.SetValue(NewAttributeName, cached.Classification);
                    caseRow.SetValue(explainColumnName, cached.Explanation);
                    continue;
                }

                LlmSingleCaseInput llmSingleCaseInput = new LlmSingleCaseInput();

                List<NamedValue> namedValues = new List<NamedValue>();

                foreach (string cl in CaseAttributeColumnList)
                {
                    // String interpolation turns a null value into an empty string.
                    namedValues.Add(new NamedValue(cl, $"{caseRow.GetValue(cl)}"));
                }
                llmSingleCaseInput.CaseValues = namedValues.ToArray();

                List<LlmSingleEventInput> events = new List<LlmSingleEventInput>();
                // Events are sent in the order caseRow.Events yields them; the array is rebuilt
                // after each event, so it ends up holding all of them, and a case with no events
                // keeps the empty default.
                foreach (var e in caseRow.Events)
                {
                    List<NamedValue> eventInputs = new List<NamedValue>();

                    foreach (string ec in EventAttributeColumnList)
                    {
                        eventInputs.Add(new NamedValue(ec, $"{e.GetValue(ec)}"));
                    }
                    events.Add(new LlmSingleEventInput(e.Activity, e.Time, eventInputs.ToArray()));
                    llmSingleCaseInput.Events = events.ToArray();
                }
                llmSingleCaseInput.Categories = this.Categories;

                string json = ValdetorJson.SerializeObject(llmSingleCaseInput);

                StringBuilder sbContext = new StringBuilder();

                if (this.UserPrompt != null)
                    sbContext.AppendLine(this.UserPrompt);
                sbContext.AppendLine(json);

                LlmPredictcategoryResult result = null;

                // The newer service takes priority; the log's client is used only when no service
                // is configured, and with neither the run stops at the first uncached case.
                var llm = executionSettings.Llm;
                if (llm != null && llm.Service != null)
                {
                    result = CallLLMWithNewService(llm, sbContext.ToString());
                }
                else if (log.ChatCompletionClient != null)
                {
                    result = CallLLMWithOldClient(log.ChatCompletionClient, sbContext.ToString());
                }
                else
                {
                    throw new ValdetorEngineException(executionSettings.Llm?.WhyNone ?? NoAiHereSentence);
                }

                // A missing classification writes nothing and is not cached, so that case is asked
                // again on the next run.
                if (result?.predicted_classification != null)
                {
                    caseRow.SetValue(NewAttributeName, result.predicted_classification);
                    caseRow.SetValue(explainColumnName, result.explanation);
                    cache.Entries[caseId] = new LLMCacheEntry
                    {
                        Classification = result.predicted_classification,
                        Explanation = result.explanation,
                        CachedAt = DateTime.UtcNow
                    };
                    cacheDirty = true;
                }
            }

            // The file is written at most once per run, after the loop; if a call throws partway,
            // entries gathered in this run are not written.
            if (cacheDirty)
                SaveCache(executionSettings.ProjectDir, enrichmentBlockId, cache);

            return log;
        }

        // Calls the LLM through the new unified service, attaching the instruction as the system
        // message and the case details as the user message.
        private LlmPredictcategoryResult CallLLMWithNewService(EnrichmentLlm llm, string userContent)
        {
            // ModelId is checked here as well, since Execute only tests Service before choosing
            // this route.
            if (llm.Service == null || llm.ModelId == null)
            {
                throw new ValdetorEngineException(llm.WhyNone ?? NoAiHereSentence);
            }

            // The fixed low temperature keeps answers fairly repeatable, which matters because
            // they are cached per case.
            var request = new LLMRequest
            {
                ModelId = llm.ModelId,
                Messages = new List<LLMMessage>
                {
                    new LLMMessage { Role = LLMMessageRole.System, Content = LlmInstructions },
                    new LLMMessage { Role = LLMMessageRole.User,   Content = userContent }
                },
                Options = new LLMOptions { Temperature = 0.3f }
            };

            LLMResponse response;
            // The blocking wait surfaces the service's exception directly; cancellation passes
            // through unwrapped, and any other failure becomes a readable sentence with the
            // original exception kept as inner.
            try
            {
                response = llm.Service.SendAsync(request).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The call died on the network, or the service answered with something unusable.
                // Report it as a readable sentence and keep the whole cause.
                throw new ValdetorEngineException(llm.SentenceOf(e) ?? CallFailedSentence, e);
            }

            // A null or empty answer would give no classification to parse, so it is reported as
            // its own error.
            if (string.IsNullOrEmpty(response.Content))
            {
                throw new ValdetorEngineException(EmptyAnswerSentence);
            }

            // Models often wrap JSON in markdown fences or add surrounding prose - strip to the JSON.
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<LlmPredictcategoryResult>(response.Content);
            }
            catch
            {
                // Fallback for answers wrapped in text: for "```json
                // {"predicted_classification":"A"} ```" the substring runs from the first '{' to
                // the last '}' and is parsed again.
                int start = response.Content.IndexOf('{');
                int end = response.Content.LastIndexOf('}');
                if (start >= 0 && end > start)
                {
                    string json = response.Content.Substring(start, end - start + 1);
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<LlmPredictcategoryResult>(json);
                }
                // Without a brace pair, the original parse exception is rethrown unchanged.
                throw;
            }
        }

        // Legacy path - used when the log carries a chat completion client.
        private LlmPredictcategoryResult CallLLMWithOldClient(ChatCompletionClientBase llmClient, string userContent)
        {
            // Instructions and case content go as two separate arguments, mirroring the system and
            // user messages of the newer route.
            var retValue = llmClient.RequestChatCompletionAsync(LlmInstructions, userContent).GetAwaiter().GetResult();

            if (retValue == null)
                throw new ValdetorEngineException(OperatorName + " - LLM result is null.");

            if (!retValue.Success)
                throw new ValdetorEngineException(OperatorName + " - LLM result is not successful. " + retValue.ErrorMessage);

            // Unlike the newer route, no brace-stripping fallback is applied here.
            return retValue.DeserializeResponseTextAs<LlmPredictcategoryResult>();
        }

        private string GetSettingsHash()
        {
            // Fields are joined by "|" and list items by ","; for example categories
            // "Order","Refund", case column "Region", no event columns and no prompt give
            // "Order,Refund|Region|||" followed by the instructions.
            var raw = string.Join("|",
                string.Join(",", Categories ?? Array.Empty<string>()),
                string.Join(",", CaseAttributeColumnList ?? Array.Empty<string>()),
                string.Join(",", EventAttributeColumnList ?? Array.Empty<string>()),
                UserPrompt ?? "",
                LlmInstructions ?? ""
            );
            // SHA-256 of the UTF-8 bytes, stored as Base64 in the cache file and compared as a
            // plain string.
            using var sha = SHA256.Create();
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(raw)));
        }

        private static string GetCacheFilePath(string projectDir, Guid blockId)
        {
            // Files live at ProjectDir/EBlocks/LLMCache/<blockId>.json; the directory is created
            // even when only loading.
            var dir = Path.Combine(projectDir, "EBlocks", "LLMCache");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, $"{blockId}.json");
        }

        private static LLMPredictionCache LoadCache(string projectDir, Guid blockId)
        {
            var path = GetCacheFilePath(projectDir, blockId);
            // A missing, unreadable or null-parsing file all yield an empty cache with an empty
            // hash, which then fails the hash check in Execute.
            if (!File.Exists(path)) return new LLMPredictionCache();
            try { return JsonConvert.DeserializeObject<LLMPredictionCache>(File.ReadAllText(path)) ?? new LLMPredictionCache(); }
            catch { return new LLMPredictionCache(); }
        }

        private static void SaveCache(string projectDir, Guid blockId, LLMPredictionCache cache)
        {
            var path = GetCacheFilePath(projectDir, blockId);
            // The whole cache is rewritten, including entries that were loaded and reused.
            var json = ValdetorJson.SerializeObject(cache);
            File.WriteAllText(path, json);
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Returns false for every log; reuse of earlier answers happens through the per-block
            // cache in Execute.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // Copies only the name, column lists, prompt and categories; other properties keep
            // their current values, and null parsed text changes nothing.
            EnrichmentLLMPredictor settings = JsonConvert.DeserializeObject<EnrichmentLLMPredictor>(text);

            if (settings != null)
            {
                this.NewAttributeName = settings.NewAttributeName;
                this.CaseAttributeColumnList = settings.CaseAttributeColumnList;
                this.EventAttributeColumnList = settings.EventAttributeColumnList;
                this.UserPrompt = settings.UserPrompt;
                this.Categories = settings.Categories;

                if (settings.FilterListSettings != null)
                    this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
            }
        }

        public string SaveSettingsToString()
        {
            // The filter is refreshed into FilterListSettings first, because FilterList itself is
            // not serialized.
            this.FilterListSettings = FilterList.SaveSettingsToString();
            var json = ValdetorJson.SerializeObject(this);
            return json;
        }
    }
}
