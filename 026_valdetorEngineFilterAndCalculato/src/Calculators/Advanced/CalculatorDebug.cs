/*
 * Fakes a calculation for testing: it returns a random single value and, depending on its
 * settings, attaches an error or a warning, or blocks for a set time while raising progress
 * events. HasError is checked before HasWarning, and either one returns before any delay or
 * progress report. Settings round-trip through JSON, and loading copies the five settable
 * properties onto the existing instance.
 */
using System;
using System.Diagnostics;
using System.Threading;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    public class CalculatorDebug : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Seconds that Calculate blocks the calling thread while reporting progress; zero or
        /// negative skips the wait.
        /// </summary>
        public double ExecutionSeconds { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public bool HasWarning { get; set; }
        public string WarningMessage { get; set; }

        public event CalculateProgressChangedEventHandler ProgressEvent;


        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }


        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }


        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Random.Next(0, 10) yields an integer from 0 to 9 inclusive.
            Random Random = new Random();
            var output = new CalculatorOutputBase()
            {
                OperatorName = nameof(CalculatorRateOverTime),
                SingleValue = Random.Next(0, 10),
                Result = new CalculatorResult(BlockResultTypeEnum.Success),
            };

            // An error returns at once, so no progress event is raised, not even the final 100.
            if (this.HasError)
            {
                output.Result = output.Result.AddErrorMessage(this.ErrorMessage ?? "Unknown error");
                return output;
            }

            if (this.HasWarning)
            {
                output.Result = output.Result.AddWarningMessage(this.WarningMessage ?? "Unknown warning");
                return output;
            }

            // Polls every 100 ms until the stopwatch passes ExecutionSeconds, so the real wait can
            // overrun by up to one sleep.
            if (this.ExecutionSeconds > 0)
            {
                var stopWatch = Stopwatch.StartNew();
                var totalSeconds = 0.0;

                while (totalSeconds < this.ExecutionSeconds)
                {
                    Thread.Sleep(100);
                    totalSeconds = stopWatch.Elapsed.TotalSeconds;

                    try
                    {
                        // With ExecutionSeconds 2 and 1.0 s elapsed this gives 50; the last pass
                        // can exceed 100 after oversleeping, hence the clamp.
                        var calculatedValue = 100.0d * totalSeconds / ExecutionSeconds;
                        if (calculatedValue > 100)
                        {
                            calculatedValue = 100;
                        }

                        ProgressEvent?.Invoke((int)calculatedValue);
                    }
                    catch (Exception e)
                    {
                        // A throwing handler is logged and the loop keeps running.
                        Log.Error(e, e.Message ?? "");
                    }
                }
            }

            // We are at 100%
            try
            {
                // Reached after any wait, and also when ExecutionSeconds is zero, so listeners
                // always see 100 on the success path.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            return output;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }


        public void LoadSettingsFromText(string text)
        {
            // Null or empty text leaves the current settings untouched.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var loaded = JsonConvert.DeserializeObject<CalculatorDebug>(text);
            if (loaded != null)
            {
                this.ExecutionSeconds = loaded.ExecutionSeconds;
                this.HasError = loaded.HasError;
                this.ErrorMessage = loaded.ErrorMessage;
                this.HasWarning = loaded.HasWarning;
                this.WarningMessage = loaded.WarningMessage;
            }
        }


        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }
    }
}
