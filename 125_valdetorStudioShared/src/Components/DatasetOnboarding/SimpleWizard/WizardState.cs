/*
 * Tracks an ordered list of wizard steps and the index of the step in focus, and works out
 * navigation flags, progress and status counts from those two on every read rather than storing
 * them. The navigation methods move the index only within the bounds of Steps. The marking methods
 * write a status onto whichever step the index points at, so a caller moves to a step before
 * marking it. One factory builds nine feature steps at positions 0–8. The other puts a Welcome
 * step at 0 and shifts the same steps to 1–9, setting HasIntroductionTab so FeatureStepOffset and
 * CurrentFeatureStepIndex can map between the two numberings.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard
{
    /// <summary>
    /// Holds the current state of the wizard including navigation and step statuses.
    /// </summary>
    public class WizardState
    {
        /// <summary>
        /// List of wizard steps with their statuses
        /// </summary>
        public List<WizardStepInfo> Steps { get; set; } = new List<WizardStepInfo>();

        /// <summary>
        /// Index of the currently focused step
        /// </summary>
        public int CurrentStepIndex { get; set; } = 0;

        /// <summary>
        /// Gets the current step info
        /// </summary>
        public WizardStepInfo CurrentStep =>
            Steps.Count > CurrentStepIndex ? Steps[CurrentStepIndex] : null;

        /// <summary>
        /// True if there is a previous step to go back to
        /// </summary>
        public bool CanGoBack => CurrentStepIndex > 0;

        /// <summary>
        /// True if there is a next step to advance to
        /// </summary>
        public bool CanGoForward => CurrentStepIndex < Steps.Count - 1;

        /// <summary>
        /// True if on the last step (where "Run" button should show)
        /// </summary>
        public bool IsLastStep => CurrentStepIndex == Steps.Count - 1;

        /// <summary>
        /// Progress percentage based on current step position (1-based)
        /// </summary>
        public int ProgressPercentage =>
            Steps.Count > 0 ? (int)((CurrentStepIndex + 1) * 100.0 / Steps.Count) : 0;

        /// <summary>
        /// Number of steps that have been completed
        /// </summary>
        public int CompletedStepCount =>
            Steps.Count(s => s.Status == StepStatus.Completed);

        /// <summary>
        /// Number of steps that have been skipped
        /// </summary>
        public int SkippedStepCount =>
            Steps.Count(s => s.Status == StepStatus.Skipped);

        /// <summary>
        /// Number of steps that have actual configured data (excludes introduction)
        /// </summary>
        public int ConfiguredStepCount =>
            Steps.Count(s => s.IsConfigured && !s.IsIntroduction);

        /// <summary>
        /// Flag indicating that configuration changed and enrichment should be re-run
        /// </summary>
        public bool NeedsEnrichmentRerun { get; set; } = false;

        /// <summary>
        /// Navigate to a specific step by index
        /// </summary>
        public void GoToStep(int index)
        {
            // Indexes outside 0..Steps.Count-1 are ignored rather than clamped or rejected with an
            // exception, so the caller gets no signal that nothing happened. With an empty Steps
            // list every index fails this test and the index stays where it was. With the ten-step
            // introduction layout, GoToStep(10) or GoToStep(-1) leaves CurrentStepIndex unchanged.
            if (index >= 0 && index < Steps.Count)
            {
                // Only the index changes; no step status is touched, so any steps jumped over are
                // neither completed nor skipped. CurrentStep, CanGoBack, CanGoForward, IsLastStep
                // and ProgressPercentage are all computed from this index, so they follow at once.
                // For example, jumping to index 4 of nine steps gives ProgressPercentage (4 + 1) *
                // 100.0 / 9 = 55.5…, which the int cast truncates to 55.
                CurrentStepIndex = index;
            }
        }

        /// <summary>
        /// Navigate to next step
        /// </summary>
        public void GoToNextStep()
        {
            // CanGoForward compares against Steps.Count - 1, so on the last step this call does
            // nothing. For an empty list the bound is -1 and 0 < -1 is false, so the index never
            // moves past the end or into an empty list.
            if (CanGoForward)
            {
                // Example with the ten-step introduction layout: moving from index 8 to 9 makes
                // IsLastStep true and CanGoForward false, and ProgressPercentage becomes (9 + 1) *
                // 100.0 / 10 = 100. The status of the step being left is unchanged; marking it is
                // a separate call.
                CurrentStepIndex++;
            }
        }

        /// <summary>
        /// Navigate to previous step
        /// </summary>
        public void GoToPreviousStep()
        {
            // CanGoBack is simply CurrentStepIndex > 0, so at position 0 (the Welcome step, or the
            // first feature step when there is no introduction) this is a no-op.
            if (CanGoBack)
            {
                // With an introduction tab, stepping back from 1 to 0 puts CurrentFeatureStepIndex
                // at 1 - 1 = -1, the value that marks the Welcome step, so that value cannot be
                // used directly as a feature position.
                CurrentStepIndex--;
            }
        }

        /// <summary>
        /// Mark current step as completed
        /// </summary>
        public void MarkCurrentAsCompleted()
        {
            // CurrentStep is null when CurrentStepIndex is at or beyond Steps.Count, which
            // includes every index on an empty list, so the call then does nothing instead of
            // throwing. The property is evaluated again for the assignment, and both reads see the
            // same step because nothing changes the index in between.
            if (CurrentStep != null)
            {
                // The status is overwritten whatever it was, so a previously skipped step marked
                // completed moves from SkippedStepCount to CompletedStepCount; both counts are
                // recounted over Steps on each read. IsConfigured is a separate flag and is not
                // touched here, so ConfiguredStepCount is unaffected.
                CurrentStep.Status = StepStatus.Completed;
            }
        }

        /// <summary>
        /// Mark current step as skipped
        /// </summary>
        public void MarkCurrentAsSkipped()
        {
            // Same guard as MarkCurrentAsCompleted: with no step at the current index the call is
            // silently ignored.
            if (CurrentStep != null)
            {
                // Skipped replaces Completed as well, so the latest mark wins. For example,
                // completing and then skipping the same step leaves CompletedStepCount one lower
                // and SkippedStepCount one higher than before the second call.
                CurrentStep.Status = StepStatus.Skipped;
            }
        }

        /// <summary>
        /// Create initial wizard state with all available feature steps
        /// </summary>
        public static WizardState CreateDefault()
        {
            // Builds the layout without an introduction. HasIntroductionTab keeps its default
            // false, so FeatureStepOffset is 0, CurrentFeatureStepIndex equals CurrentStepIndex,
            // and the wizard opens at index 0 on Process Information. Status, StepType and
            // IsConfigured are not set here, so every step starts with the values WizardStepInfo
            // gives them by default. NeedsEnrichmentRerun starts false, and nothing in this class
            // sets it.
            return new WizardState
            {
                Steps = new List<WizardStepInfo>
                {
                    new WizardStepInfo
                    {
                        // Each step's Index is written to match its position in Steps (0 to 8
                        // here). Navigation in this class uses list positions and never reads
                        // Index, so if steps are added or reordered these numbers must be updated
                        // by hand to stay in line with positions.
                        Index = 0,
                        Name = "Process Information",
                        Description = "Identify process type and context",
                        WhyItMatters = "Provide context about your business process to get better AI insights and accurate reporting.",
                        WhatIsThis = "Process Information captures metadata about your business process. valdetor can analyze your data to suggest what type of process this is (e.g., Purchase-to-Pay, Order-to-Cash) and what industry it serves.",
                        WhyUseIt = new[]
                        {
                            "Better AI responses with process context",
                            "Accurate process classification for reporting",
                            "Custom LLM instructions for your specific workflow"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 1,
                        Name = "Activity Costs",
                        Description = "Cost estimates",
                        WhyItMatters = "Set estimated costs and times per activity for cost analysis. Calculate the true cost of your processes.",
                        WhatIsThis = "Activity Costs set estimated monetary costs and time durations for each activity. This enables cost analysis and ROI calculations for your processes.",
                        WhyUseIt = new[]
                        {
                            "Cost analysis and reporting",
                            "Resource planning and allocation",
                            "Process optimization ROI"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 2,
                        Name = "Case Completion",
                        Description = "Identify completed cases",
                        WhyItMatters = "Identify which cases are complete vs still in progress. Essential for accurate KPIs like throughput and cycle time.",
                        WhatIsThis = "Case Completion identifies milestone activities that indicate when a case is complete. Cases are considered complete when ANY of these activities appear ANYWHERE in the case.",
                        WhyUseIt = new[]
                        {
                            "Accurate KPIs (throughput, cycle time)",
                            "Distinguish completed vs in-progress cases",
                            "Proper case status reporting"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 3,
                        Name = "Activity Cleanup",
                        Description = "Remove noise and standardize activities",
                        WhyItMatters = "Clean your event log by removing noise, standardizing names, and eliminating duplicate events for clearer analysis.",
                        WhatIsThis = "Activity Cleanup lets you remove system-generated noise activities, standardize inconsistent activity names, and collapse repeated consecutive activities (stutters). AI can suggest cleanup actions based on your data patterns.",
                        WhyUseIt = new[]
                        {
                            "Remove system-generated activities that clutter analysis",
                            "Standardize inconsistent activity names",
                            "Eliminate repeated consecutive activities (stutters)",
                            "Focus on activities that matter"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 4,
                        Name = "Working Calendar",
                        Description = "Configure business hours",
                        WhyItMatters = "Calculate durations in business hours, not calendar time. Exclude weekends and holidays for accurate performance metrics.",
                        WhatIsThis = "A working calendar lets you calculate durations in business hours instead of calendar time. This excludes weekends and holidays from your duration calculations.",
                        WhyUseIt = new[]
                        {
                            "More accurate cycle time metrics",
                            "Fair comparison of cases that span weekends",
                            "Proper SLA tracking based on business hours"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 5,
                        Name = "Expected Order",
                        Description = "Define process sequence",
                        WhyItMatters = "Define the ideal sequence of activities in your process. Detect when cases deviate from your expected workflow.",
                        WhatIsThis = "Expected Order defines the ideal sequence of activities in your process. When cases deviate from this order, you can identify and analyze the variations.",
                        WhyUseIt = new[]
                        {
                            "Detect deviations from the expected process",
                            "Identify rework and loop-backs",
                            "Conformance checking for process compliance"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 6,
                        Name = "Performance",
                        Description = "Set duration targets",
                        WhyItMatters = "Set duration targets for activity pairs. Categorize as Fast, Normal, or Slow to quickly spot performance issues.",
                        WhatIsThis = "Performance thresholds let you categorize cases as Fast, Normal, or Slow based on their duration. This makes it easy to spot performance issues at a glance.",
                        WhyUseIt = new[]
                        {
                            "SLA tracking and monitoring",
                            "Quick identification of slow cases",
                            "Performance trend analysis"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 7,
                        Name = "Freeze Time",
                        Description = "Lock analysis time",
                        WhyItMatters = "Lock the 'current time' for reproducible analysis. Useful for testing and historical comparisons where you need consistent results.",
                        WhatIsThis = "Freeze Time locks the 'current time' to a specific date for reproducible analysis. All duration calculations for open cases will use this frozen time instead of the actual current time.",
                        WhyUseIt = new[]
                        {
                            "Reproducible results across multiple runs",
                            "Historical analysis comparing different time periods",
                            "Consistent numbers during presentations"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 8,
                        Name = "BPMN Conformance",
                        Description = "Compare process to BPMN model",
                        WhyItMatters = "Compare your actual process execution against a BPMN process model to identify deviations and ensure compliance.",
                        WhatIsThis = "BPMN Conformance lets you upload a BPMN 2.0 process model and compare your event log against it. valdetor will identify where cases deviate from the expected model.",
                        WhyUseIt = new[]
                        {
                            "Identify deviations from your designed process",
                            "Compliance checking against standard procedures",
                            "Quantify how often the real process matches the model"
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Create wizard state with Welcome tab at index 0 (Simple Wizard mode)
        /// </summary>
        public static WizardState CreateWithIntroduction()
        {
            // Built with separate assignments rather than one initializer. CurrentStepIndex is
            // left at 0, so the wizard opens on the Welcome step, where CanGoBack is false and
            // ProgressPercentage is 1 * 100.0 / 10 = 10.
            var state = new WizardState();
            // This flag is what FeatureStepOffset and CurrentFeatureStepIndex read. With it set,
            // list position 4 (Activity Cleanup) gives CurrentFeatureStepIndex 4 - 1 = 3, which is
            // the Index that same step carries in CreateDefault, so feature positions line up
            // between the two layouts.
            state.HasIntroductionTab = true;
            // Ten steps: the Welcome step followed by the same nine feature steps as
            // CreateDefault, in the same order, each Index raised by one. The texts are repeated
            // rather than shared, so a change to a feature step's wording has to be made in both
            // factories to keep the two modes consistent.
            state.Steps = new List<WizardStepInfo>
                {
                    // Index 0: Welcome/Introduction step
                    new WizardStepInfo
                    {
                        // The Welcome step leaves WhyItMatters and WhatIsThis empty and WhyUseIt
                        // as an empty array rather than null, and is marked configured from the
                        // start. ConfiguredStepCount leaves out any step whose IsIntroduction is
                        // true, whatever its IsConfigured value.
                        Index = 0,
                        Name = "Welcome",
                        Description = "Get started with the Simple Wizard",
                        StepType = WizardStepType.Introduction,
                        WhyItMatters = "",
                        WhatIsThis = "",
                        WhyUseIt = System.Array.Empty<string>(),
                        IsConfigured = true // Always shows as configured
                    },
                    // Feature steps shifted by 1
                    new WizardStepInfo
                    {
                        Index = 1,
                        Name = "Process Information",
                        Description = "Identify process type and context",
                        WhyItMatters = "Provide context about your business process to get better AI insights and accurate reporting.",
                        WhatIsThis = "Process Information captures metadata about your business process. valdetor can analyze your data to suggest what type of process this is (e.g., Purchase-to-Pay, Order-to-Cash) and what industry it serves.",
                        WhyUseIt = new[]
                        {
                            "Better AI responses with process context",
                            "Accurate process classification for reporting",
                            "Custom LLM instructions for your specific workflow"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 2,
                        Name = "Activity Costs",
                        Description = "Cost estimates",
                        WhyItMatters = "Set estimated costs and times per activity for cost analysis. Calculate the true cost of your processes.",
                        WhatIsThis = "Activity Costs set estimated monetary costs and time durations for each activity. This enables cost analysis and ROI calculations for your processes.",
                        WhyUseIt = new[]
                        {
                            "Cost analysis and reporting",
                            "Resource planning and allocation",
                            "Process optimization ROI"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 3,
                        Name = "Case Completion",
                        Description = "Identify completed cases",
                        WhyItMatters = "Identify which cases are complete vs still in progress. Essential for accurate KPIs like throughput and cycle time.",
                        WhatIsThis = "Case Completion identifies milestone activities that indicate when a case is complete. Cases are considered complete when ANY of these activities appear ANYWHERE in the case.",
                        WhyUseIt = new[]
                        {
                            "Accurate KPIs (throughput, cycle time)",
                            "Distinguish completed vs in-progress cases",
                            "Proper case status reporting"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 4,
                        Name = "Activity Cleanup",
                        Description = "Remove noise and standardize activities",
                        WhyItMatters = "Clean your event log by removing noise, standardizing names, and eliminating duplicate events for clearer analysis.",
                        WhatIsThis = "Activity Cleanup lets you remove system-generated noise activities, standardize inconsistent activity names, and collapse repeated consecutive activities (stutters). AI can suggest cleanup actions based on your data patterns.",
                        WhyUseIt = new[]
                        {
                            "Remove system-generated activities that clutter analysis",
                            "Standardize inconsistent activity names",
                            "Eliminate repeated consecutive activities (stutters)",
                            "Focus on activities that matter"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 5,
                        Name = "Working Calendar",
                        Description = "Configure business hours",
                        WhyItMatters = "Calculate durations in business hours, not calendar time. Exclude weekends and holidays for accurate performance metrics.",
                        WhatIsThis = "A working calendar lets you calculate durations in business hours instead of calendar time. This excludes weekends and holidays from your duration calculations.",
                        WhyUseIt = new[]
                        {
                            "More accurate cycle time metrics",
                            "Fair comparison of cases that span weekends",
                            "Proper SLA tracking based on business hours"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 6,
                        Name = "Expected Order",
                        Description = "Define process sequence",
                        WhyItMatters = "Define the ideal sequence of activities in your process. Detect when cases deviate from your expected workflow.",
                        WhatIsThis = "Expected Order defines the ideal sequence of activities in your process. When cases deviate from this order, you can identify and analyze the variations.",
                        WhyUseIt = new[]
                        {
                            "Detect deviations from the expected process",
                            "Identify rework and loop-backs",
                            "Conformance checking for process compliance"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 7,
                        Name = "Performance",
                        Description = "Set duration targets",
                        WhyItMatters = "Set duration targets for activity pairs. Categorize as Fast, Normal, or Slow to quickly spot performance issues.",
                        WhatIsThis = "Performance thresholds let you categorize cases as Fast, Normal, or Slow based on their duration. This makes it easy to spot performance issues at a glance.",
                        WhyUseIt = new[]
                        {
                            "SLA tracking and monitoring",
                            "Quick identification of slow cases",
                            "Performance trend analysis"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 8,
                        Name = "Freeze Time",
                        Description = "Lock analysis time",
                        WhyItMatters = "Lock the 'current time' for reproducible analysis. Useful for testing and historical comparisons where you need consistent results.",
                        WhatIsThis = "Freeze Time locks the 'current time' to a specific date for reproducible analysis. All duration calculations for open cases will use this frozen time instead of the actual current time.",
                        WhyUseIt = new[]
                        {
                            "Reproducible results across multiple runs",
                            "Historical analysis comparing different time periods",
                            "Consistent numbers during presentations"
                        }
                    },
                    new WizardStepInfo
                    {
                        Index = 9,
                        Name = "BPMN Conformance",
                        Description = "Compare process to BPMN model",
                        WhyItMatters = "Compare your actual process execution against a BPMN process model to identify deviations and ensure compliance.",
                        WhatIsThis = "BPMN Conformance lets you upload a BPMN 2.0 process model and compare your event log against it. valdetor will identify where cases deviate from the expected model.",
                        WhyUseIt = new[]
                        {
                            "Identify deviations from your designed process",
                            "Compliance checking against standard procedures",
                            "Quantify how often the real process matches the model"
                        }
                    }
                };
            // The returned state has CurrentStepIndex 0 and NeedsEnrichmentRerun false. As with
            // CreateDefault, new step objects are built on each call, so two states never share
            // steps.
            return state;
        }

        /// <summary>
        /// Index offset for feature steps (1 when Introduction tab is present, 0 otherwise)
        /// </summary>
        public int FeatureStepOffset => HasIntroductionTab ? 1 : 0;

        /// <summary>
        /// Current feature step index (0-8), or -1 if on Introduction (Simple Wizard only)
        /// </summary>
        public int CurrentFeatureStepIndex => HasIntroductionTab ? CurrentStepIndex - 1 : CurrentStepIndex;

        /// <summary>
        /// True if this wizard state has an Introduction tab at index 0 (Simple Wizard mode)
        /// </summary>
        public bool HasIntroductionTab { get; set; } = false;
    }
}
