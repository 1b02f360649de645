using System;
using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
    /// <summary>
    /// One Boolean control column of the case table and how many cases violate it (a true value).
    /// ViolationPercentage and ComplianceRate are percents (0 to 100); Severity follows the violation
    /// rate with the same bands the report uses for categories: above 20% Critical, above 10% High,
    /// above 5% Medium, any violation Low, none None.
    /// </summary>
    public class GrcControlResult
    {
        public string ColumnName { get; set; } = "";
        public string ControlName { get; set; } = "";
        public GrcControlCategory Category { get; set; }
        public int TotalCases { get; set; }
        public int ViolationCount { get; set; }
        public List<string> SampleCaseIds { get; set; } = new List<string>();

        public double ViolationPercentage => TotalCases > 0 ? (double)ViolationCount / TotalCases * 100 : 0;

        public double ComplianceRate => 100 - ViolationPercentage;

        public GrcSeverity Severity
        {
            get
            {
                var rate = ViolationPercentage;
                if (rate > 20) return GrcSeverity.Critical;
                if (rate > 10) return GrcSeverity.High;
                if (rate > 5) return GrcSeverity.Medium;
                if (ViolationCount > 0) return GrcSeverity.Low;
                return GrcSeverity.None;
            }
        }
    }

    /// <summary>
    /// One case that violates one control, with a few of the case's attributes for the auditor.
    /// </summary>
    public class GrcCaseViolation
    {
        public string CaseId { get; set; } = "";
        public string ControlName { get; set; } = "";
        public GrcControlCategory Category { get; set; }
        public GrcSeverity Severity { get; set; }
        public Dictionary<string, string> CaseAttributes { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Where the finding stands for the auditor; a violation found by the analysis is open.
        /// </summary>
        public string Status { get; set; } = "Open";
    }

    /// <summary>
    /// One case with all the controls it violates; ViolationsString lists them all.
    /// </summary>
    public class GrcConsolidatedCaseViolation
    {
        public string CaseId { get; set; } = "";
        public List<string> Violations { get; set; } = new List<string>();
        public string ViolationsString => string.Join(", ", Violations);
        public string CategoriesString { get; set; } = "";
        public GrcSeverity HighestSeverity { get; set; }
    }

    /// <summary>
    /// Scorecard of the report. OverallComplianceRate is a fraction (0 to 1); RiskLevel is
    /// "Critical", "High", "Medium" or "Low".
    /// </summary>
    public class GrcReportSummary
    {
        public int TotalControls { get; set; }
        public int ControlsWithViolations { get; set; }
        public int TotalViolations { get; set; }
        public double OverallComplianceRate { get; set; }
        public string RiskLevel { get; set; } = "";
        public Dictionary<GrcControlCategory, int> ViolationsByCategory { get; set; } = new Dictionary<GrcControlCategory, int>();
    }

    /// <summary>
    /// One control category: its controls with violations, its average violation rate (percent) and
    /// the written assessment, root cause and actions.
    /// </summary>
    public class GrcCategoryAnalysis
    {
        public GrcControlCategory Category { get; set; }
        public string CategoryDisplayName { get; set; } = "";
        public int ControlCount { get; set; }
        public int TotalViolations { get; set; }
        public double ViolationRate { get; set; }
        public List<GrcControlResult> ControlsWithViolations { get; set; } = new List<GrcControlResult>();
        public string RiskAssessment { get; set; } = "";
        public string RootCauseHypothesis { get; set; } = "";
        public List<string> RecommendedActions { get; set; } = new List<string>();
    }

    /// <summary>
    /// How compliance moves over time: the overall trend and the controls getting worse or better.
    /// </summary>
    public class GrcProcessDriftAnalysis
    {
        public string OverallTrend { get; set; } = "";
        public string DriftAssessment { get; set; } = "";
        public List<string> DegradingControls { get; set; } = new List<string>();
        public List<string> ImprovingControls { get; set; } = new List<string>();
    }
}
