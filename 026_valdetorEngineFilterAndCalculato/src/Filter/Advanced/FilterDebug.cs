/*
 * Simulates a filter run for testing: Filter returns the case view unchanged, but can first throw
 * an error or warning, or block for a set time while reporting progress. Its five settings are
 * plain properties, which SaveSettingsToString writes as JSON and LoadSettingsFromText copies
 * back. Progress goes to ProgressEvent through SafelyFireEvent.
 */
using valdetor.Types;
using System;
using System.Diagnostics;
using System.Threading;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Advanced
{
	/// <summary>
	/// Filter for debug purposes
	/// </summary>
	public class FilterDebug : IFilter
    {
        public double ExecutionSeconds { get; set; } = 0;

        public bool HasError { get; set; } = false;

        public string? ErrorMessage { get; set; }

        public bool HasWarning { get; set; } = false;

        public string? WarningMessage { get; set; }

        public event FilterProgressChangedEventHandler? ProgressEvent;

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView caseView)
        {
            // Error is checked before warning, so if both flags are set only the
            // ApplicationException is thrown, and either throw happens before any progress is
            // reported.
            if (HasError)
            {
                throw new ApplicationException(ErrorMessage);
            }

            if (HasWarning)
            {
                throw new FilterWarningException(WarningMessage ?? "Warning message not specified");
            }

            // Zero or negative ExecutionSeconds skips the wait and reports 100 at once.
            if (ExecutionSeconds > 0)
            {
                var stopWatch = Stopwatch.StartNew();
                var secondsLeft = 0.0;
                while (secondsLeft < ExecutionSeconds)
                {
                    Thread.Sleep(100);
                    secondsLeft = stopWatch.Elapsed.TotalSeconds;

                    // With ExecutionSeconds 2 and 1.0 s elapsed this gives 50. The last pass can
                    // overshoot: 2.05 s gives 102, which SafelyFireEvent caps at 100.
                    var percentComplete = 100.0 * secondsLeft / ExecutionSeconds;
                    SafelyFireEvent((int)percentComplete);
                }
            }

            // This fires even after the loop has reported 100, so handlers may see 100 twice.
            SafelyFireEvent(100);
            return caseView;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<FilterDebug>(text);
            if (settings == null)
                throw new ValdetorEngineException("Failed to deserialize FilterDebug settings");

            this.ExecutionSeconds = settings.ExecutionSeconds;
            this.HasError = settings.HasError;
            this.ErrorMessage = settings.ErrorMessage;
            this.HasWarning = settings.HasWarning;
            this.WarningMessage = settings.WarningMessage;
        }

        /// <summary>
        ///     SafelyFireEvent
        /// </summary>
        [Obsolete("Use the IFilter.UpdateProgress instead")]
        public void SafelyFireEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    percent = 100;
                }

                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception error)
            {
                // Handler exceptions are logged and swallowed, so a failing listener cannot abort
                // Filter.
                valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
            }
        }
    }
}
