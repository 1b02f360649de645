using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// State of the multi-step upload wizard.
    /// </summary>
    public class UploadStepperState
    {
        /// <summary>
        /// Number of sub-steps within the Process step.
        /// </summary>
        public const int ProcessSubStepCount = 3;

        /// <summary>
        /// Creates an UploadStepperState for CSV file uploads.
        /// 7 steps: Upload, Detect, Map, Process, Summary, Config, Create
        /// </summary>
        public static UploadStepperState CreateForCsv()
        {
            // CSV leaves all seven steps applicable, so progress is measured over all of them.
            return CreateBase(UploadFileType.Csv);
        }

        /// <summary>
        /// Creates an UploadStepperState for XES file uploads.
        /// 7 steps (Detection and Mapping marked as not applicable/skipped).
        /// </summary>
        public static UploadStepperState CreateForXes()
        {
            // XES and binary differ only in FileType. Both skip Detect and Map.
            var state = CreateBase(UploadFileType.Xes);

            // Mark Detection and Mapping as not applicable for XES
            var detectStep = state.Steps.FirstOrDefault(s => s.StepName == UploadStepName.Detect);
            var mapStep = state.Steps.FirstOrDefault(s => s.StepName == UploadStepName.Map);

            // CreateBase always adds Detect and Map, so these null checks only matter if that list
            // changes.
            if (detectStep != null)
            {
                // A non-applicable step is left out of the ProgressPercentage denominator and is
                // never set to Completed or InProgress by this class. With 5 of 7 steps
                // applicable, finishing Upload gives 1 * 100 / 5 = 20.
                detectStep.IsApplicable = false;
                detectStep.Status = UploadStepStatus.Skipped;
            }
            if (mapStep != null)
            {
                mapStep.IsApplicable = false;
                mapStep.Status = UploadStepStatus.Skipped;
            }

            return state;
        }

        /// <summary>
        /// Creates an UploadStepperState for binary XES_BIN file uploads.
        /// 7 steps (Detection and Mapping marked as not applicable/skipped).
        /// Binary files are pre-converted, so they skip the CSV-specific steps.
        /// </summary>
        public static UploadStepperState CreateForBinary()
        {
            var state = CreateBase(UploadFileType.Binary);

            // Mark Detection and Mapping as not applicable for binary files
            // (binary is already pre-converted/prepared)
            var detectStep = state.Steps.FirstOrDefault(s => s.StepName == UploadStepName.Detect);
            var mapStep = state.Steps.FirstOrDefault(s => s.StepName == UploadStepName.Map);

            if (detectStep != null)
            {
                detectStep.IsApplicable = false;
                detectStep.Status = UploadStepStatus.Skipped;
            }
            if (mapStep != null)
            {
                mapStep.IsApplicable = false;
                mapStep.Status = UploadStepStatus.Skipped;
            }

            return state;
        }

        /// <summary>
        /// Gets a step by its name.
        /// </summary>
        public UploadStepInfo GetStepByName(UploadStepName stepName)
        {
            // Returns null when no step has that name, for example after Reset has emptied Steps.
            return Steps.FirstOrDefault(s => s.StepName == stepName);
        }

        /// <summary>
        /// Advances to a specific step by name.
        /// </summary>
        public void AdvanceToStepByName(UploadStepName stepName, string message = null)
        {
            var step = GetStepByName(stepName);
            // An unknown step name is ignored, and the message is left unchanged.
            if (step != null)
            {
                AdvanceToStep(step.Index, message);
            }
        }

        /// <summary>
        /// Marks a specific step as skipped.
        /// </summary>
        public void SkipStep(UploadStepName stepName)
        {
            var step = GetStepByName(stepName);
            if (step != null)
            {
                // This overwrites any status, including Completed or InProgress. The step also
                // leaves the progress denominator, so the percentage can jump.
                step.IsApplicable = false;
                step.Status = UploadStepStatus.Skipped;
            }
        }

        private static UploadStepperState CreateBase(UploadFileType fileType)
        {
            var steps = new List<UploadStepInfo>
            {
                new UploadStepInfo { Index = 0, StepName = UploadStepName.Upload, Name = "Upload", ShortName = "Upload", Description = "Uploading file" },
                new UploadStepInfo { Index = 1, StepName = UploadStepName.Detect, Name = "Detect", ShortName = "Detect", Description = "Analyzing CSV format" },
                new UploadStepInfo { Index = 2, StepName = UploadStepName.Map, Name = "Map Columns", ShortName = "Map", Description = "Configure column mappings" },
                new UploadStepInfo { Index = 3, StepName = UploadStepName.Process, Name = "Process", ShortName = "Process", Description = "Processing dataset" },
                new UploadStepInfo { Index = 4, StepName = UploadStepName.Summary, Name = "Summary", ShortName = "Summary", Description = "Upload complete" }
            };

            // Index must match the step's position in Steps. AdvanceToStep uses it to index the
            // list, and the container uses it to decide where connectors go.
            var index = 5;
            steps.Add(new UploadStepInfo { Index = index++, StepName = UploadStepName.Config, Name = "Configure", ShortName = "Config", Description = "Configure features" });
            steps.Add(new UploadStepInfo { Index = index, StepName = UploadStepName.Create, Name = "Create", ShortName = "Create", Description = "Creating analysis" });

            // ProcessSubStep 0 means no sub-step has started yet. The container hides the sub-step
            // dots while it is 0.
            return new UploadStepperState
            {
                IsActive = true,
                FileType = fileType,
                CurrentStepIndex = 0,
                ProcessSubStep = 0,
                Steps = steps
            };
        }

        /// <summary>
        /// List of all steps in the upload process.
        /// </summary>
        public List<UploadStepInfo> Steps { get; private set; } = new List<UploadStepInfo>();

        /// <summary>
        /// Current step index (0-based).
        /// </summary>
        public int CurrentStepIndex { get; private set; }

        /// <summary>
        /// Gets the current step based on CurrentStepIndex.
        /// </summary>
        public UploadStepInfo CurrentStep
        {
            get
            {
                // After Reset, Steps is empty and CurrentStepIndex is 0, so this returns null.
                if (CurrentStepIndex < 0 || CurrentStepIndex >= Steps.Count)
                {
                    return null;
                }
                return Steps[CurrentStepIndex];
            }
        }

        /// <summary>
        /// Current status/message of the active step.
        /// </summary>
        public string SubstepMessage { get; private set; }

        /// <summary>
        /// Calculates the progress percentage based on completed steps.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                if (Steps.Count == 0)
                {
                    return 0;
                }

                var applicableSteps = Steps.Where(s => s.IsApplicable).ToList();
                if (applicableSteps.Count == 0)
                {
                    return 0;
                }

                var completedCount = applicableSteps.Count(s => s.Status == UploadStepStatus.Completed);
                // Integer truncation means 2 of 7 completed gives 28, not 29. The value reaches
                // 100 only when every applicable step is Completed.
                return (int)(completedCount * 100.0 / applicableSteps.Count);
            }
        }

        /// <summary>
        /// Whether the upload stepper is currently showing.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// The detected file type.
        /// </summary>
        public UploadFileType FileType { get; private set; }

        /// <summary>
        /// Current sub-step within the Process step.
        /// 1 = Converting to event log, 2 = Saving dataset, 3 = Running enrichments
        /// </summary>
        public int ProcessSubStep { get; private set; }

        /// <summary>
        /// Advances to a specific step index. Marks all previous steps as completed.
        /// </summary>
        /// <param name="stepIndex">The 0-based index of the step to advance to.</param>
        /// <param name="message">Optional status message to display.</param>
        public void AdvanceToStep(int stepIndex, string message = null)
        {
            // An out-of-range index changes nothing, not even the message.
            if (stepIndex < 0 || stepIndex >= Steps.Count)
            {
                return;
            }

            // Mark all previous steps as completed
            for (var i = 0; i < stepIndex; i++)
            {
                // Only steps before the target are touched. An earlier Error step becomes
                // Completed. Moving backwards leaves later steps with their old status.
                if (Steps[i].IsApplicable && Steps[i].Status != UploadStepStatus.Completed)
                {
                    Steps[i].Status = UploadStepStatus.Completed;
                }
            }

            // Set the new current step
            CurrentStepIndex = stepIndex;
            // A skipped target still becomes the current step but keeps its Skipped status.
            if (Steps[stepIndex].IsApplicable)
            {
                Steps[stepIndex].Status = UploadStepStatus.InProgress;
            }

            // A null message clears the previous one.
            SubstepMessage = message;
        }

        /// <summary>
        /// Updates the status message without changing the step.
        /// </summary>
        public void UpdateMessage(string message)
        {
            SubstepMessage = message;
        }

        /// <summary>
        /// Sets the current sub-step within the Process step.
        /// </summary>
        public void SetProcessSubStep(int subStep, string message = null)
        {
            // Values outside 1..ProcessSubStepCount are ignored. A null message keeps the previous
            // one, unlike AdvanceToStep, which clears it.
            if (subStep >= 1 && subStep <= ProcessSubStepCount)
            {
                ProcessSubStep = subStep;
                if (message != null)
                {
                    SubstepMessage = message;
                }
            }
        }

        /// <summary>
        /// Gets the display name for the current process sub-step.
        /// </summary>
        public string GetProcessSubStepName()
        {
            // Sub-step 0 (not started) falls to the generic text.
            return ProcessSubStep switch
            {
                1 => "Converting to event log...",
                2 => "Saving dataset...",
                3 => "Running enrichments...",
                _ => "Processing..."
            };
        }

        /// <summary>
        /// Marks the current step as completed if it is applicable.
        /// </summary>
        public void CompleteCurrentStep()
        {
            // Skipped steps keep their Skipped status even when they are current.
            if (CurrentStep != null && CurrentStep.IsApplicable)
            {
                CurrentStep.Status = UploadStepStatus.Completed;
            }
        }

        /// <summary>
        /// Marks the current step as failed.
        /// </summary>
        public void MarkError(string errorMessage = null)
        {
            // CurrentStepIndex is not changed, so the wizard stays on the failed step. A null
            // errorMessage clears any earlier message.
            if (CurrentStep != null)
            {
                CurrentStep.Status = UploadStepStatus.Error;
                CurrentStep.ErrorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Completes the entire upload wizard.
        /// </summary>
        public void Complete()
        {
            // Mark all applicable steps as completed
            foreach (var step in Steps.Where(s => s.IsApplicable))
            {
                // This overwrites Error statuses as well. Non-applicable steps stay Skipped.
                step.Status = UploadStepStatus.Completed;
            }
            SubstepMessage = "Complete";
            IsActive = false;
        }

        /// <summary>
        /// Cancels the upload wizard.
        /// </summary>
        public void Cancel()
        {
            // Step statuses are left as they were when cancelled.
            IsActive = false;
            SubstepMessage = null;
        }

        /// <summary>
        /// Resets the stepper to its initial state.
        /// </summary>
        public void Reset()
        {
            // With Steps empty, lookups return null, advancing is ignored and ProgressPercentage
            // is 0 until a new state is built.
            Steps.Clear();
            CurrentStepIndex = 0;
            SubstepMessage = null;
            IsActive = false;
        }
    }
}
