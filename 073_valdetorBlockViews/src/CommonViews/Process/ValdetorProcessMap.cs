/*
 * Plain data objects for a process map: conformance results with derived percentages and a list of
 * missing edges, plus flags for which viewport sides an element lies within. Only
 * ConformanceOverlayData has logic, and its lookup and percentages read the other stored
 * properties, so those must be filled first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using valdetor.Engine.Model.Super;
using valdetor.Super.ProcessMap;
using Microsoft.AspNetCore.Components;

namespace valdetor.BlockViews.CommonViews.Process
{
    /// <summary>
    /// Conformance metrics overlay data for process map visualization.
    /// Distinguishes between perfect-fit and deviation paths.
    /// </summary>
    public class ConformanceOverlayData
    {
        public double Fitness { get; set; }
        public int PerfectFitTraces { get; set; }
        public int TracesReplayed { get; set; }
        public List<MissingTransitionEdgeInfo> MissingTransitions { get; set; } = new();
        public DateTime CalculatedAt { get; set; }
        public int TotalCasesInDataset { get; set; }
        public int DisplayedCases { get; set; }

        /// <summary>
        /// Checks if a specific A->B transition is missing from the process model.
        /// </summary>
        public bool IsTransitionMissing(string fromActivity, string toActivity)
        {
            // This is a linear scan with exact, case-sensitive matching on both ends. Direction
            // matters, so a missing A->B does not make B->A missing, and an empty list gives
            // false.
            foreach (var edge in MissingTransitions)
            {
                if (edge.FromActivity == fromActivity && edge.ToActivity == toActivity)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With no dataset total this reports 100 instead of dividing by zero; for example, 250 of
        /// 1000 cases gives 25.
        /// </summary>
        public double DisplayedCasesPercentage =>
            TotalCasesInDataset > 0 ? (double)DisplayedCases / TotalCasesInDataset * 100 : 100;

        /// <summary>
        /// Zero replayed traces yields 0, unlike the displayed figure above; for example, 45 of 60
        /// gives 75.
        /// </summary>
        public double PerfectFitPercentage =>
            TracesReplayed > 0 ? (double)PerfectFitTraces / TracesReplayed * 100 : 0;
    }

    public class MissingTransitionEdgeInfo
    {
        public string FromActivity { get; set; } = "";
        public string ToActivity { get; set; } = "";
        public int Count { get; set; }
        public double Percentage { get; set; }
    }

    public class ElementWithinViewport
    {
        public bool Top { get; set; }

        public bool Left { get; set; }

        public bool Right { get; set; }

        public bool Bottom { get; set; }

        public bool Any { get; set; }
    }
}
