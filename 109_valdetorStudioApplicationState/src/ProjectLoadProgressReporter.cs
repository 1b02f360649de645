/*
 * Publishes project-load progress as ProjectLoadStatusChangedEvent messages on the session bus,
 * one per call. Each instance is fixed to one step of the load (step name, step number, total
 * steps) and combines that with per-item detail supplied by the caller. The overall percentage
 * depends only on the step fields, so it stays the same for the life of an instance while the
 * detail percentage changes with each report.
 */
using valdetor.SolutionIO;
using valdetor.Studio.CoPilot;
using valdetor.ComponentBus;

namespace valdetor.Studio.ApplicationState
{
    /// <summary>
    /// Implements IProgressReporter to publish project load progress updates via SessionBus.
    /// </summary>
    public class ProjectLoadProgressReporter : IProgressReporter
    {
        private readonly ISessionBus _sessionBus;
        private readonly string _currentStep;
        private readonly int _stepNumber;
        private readonly int _totalSteps;

        public ProjectLoadProgressReporter(ISessionBus sessionBus, string currentStep, int stepNumber, int totalSteps)
        {
            _sessionBus = sessionBus;
            _currentStep = currentStep;
            _stepNumber = stepNumber;
            _totalSteps = totalSteps;
        }

        /// <summary>
        /// Example: an instance for step 2 of 4, called with current 3 and total 12, publishes
        /// DetailPercent 25, DetailItemCount "3 of 12" and PercentComplete 50.
        /// </summary>
        public void ReportDetailProgress(string? description, int current, int total)
        {
            // A zero total would make the detail percentage a division by zero, so it is treated
            // as a request to clear the detail instead.
            if (total == 0)
            {
                ClearDetailProgress();
                return;
            }

            // Calculate percentages
            int detailPercent = (int)(((double)current / total) * 100);
            string itemCount = $"{current} of {total}";

            // Calculate overall progress based on current step
            int overallPercent = (int)(((double)_stepNumber / _totalSteps) * 100);

            var status = new ProjectLoadStatus
            {
                CurrentStep = _currentStep,
                StepNumber = _stepNumber,
                TotalSteps = _totalSteps,
                PercentComplete = overallPercent,
                DetailDescription = description,
                DetailItemCount = itemCount,
                DetailPercent = detailPercent
            };

            // Publish status via SessionBus
            _sessionBus.Publish(new ProjectLoadStatusChangedEvent { Status = status });

            // Adding a delay to assist with displaying the progress
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Publishes a status with the same step fields, but with the detail text and item count
        /// set to null and DetailPercent set to -1.
        /// </summary>
        public void ClearDetailProgress()
        {
            int overallPercent = (int)(((double)_stepNumber / _totalSteps) * 100);

            var status = new ProjectLoadStatus
            {
                CurrentStep = _currentStep,
                StepNumber = _stepNumber,
                TotalSteps = _totalSteps,
                PercentComplete = overallPercent,
                DetailDescription = null,
                DetailItemCount = null,
                DetailPercent = -1
            };

            _sessionBus.Publish(new ProjectLoadStatusChangedEvent { Status = status });
        }
    }
}
