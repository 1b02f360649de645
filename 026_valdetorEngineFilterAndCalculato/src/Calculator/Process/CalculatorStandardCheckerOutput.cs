using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process;

/// <summary>
/// Output from the Standard Checker calculator containing analysis results and attribute/activity issues
/// </summary>
public class CalculatorStandardCheckerOutput : CalculatorOutputBase
{
    /// <summary>
    /// Initializes a new instance of the CalculatorStandardCheckerOutput class
    /// </summary>
    public CalculatorStandardCheckerOutput() : base()
    {
        // DerivedAttributeIssues is left unset here, so it stays null until a caller assigns it.
        this.AttributeIssues = new List<Calculator.Process.ValdetorAttributeIssue>();
        this.ActivityIssues = new List<Calculator.Process.ValdetorActivityIssue>();
    }

    /// <summary>
    /// List of issues related to mandatory attributes
    /// </summary>
    public List<ValdetorAttributeIssue> AttributeIssues { get; set; }

    /// <summary>
    /// List of issues related to mandatory activities
    /// </summary>
    public List<ValdetorActivityIssue> ActivityIssues { get; set; }

    /// <summary>
    /// List of issues related to derived attributes
    /// </summary>
    public List<ValdetorAttributeIssue> DerivedAttributeIssues { get; set; }

    /// <summary>
    /// Count of mandatory attribute issues
    /// </summary>
    public int MandatoryCount { get; set; }

    /// <summary>
    /// Count of derived attribute issues
    /// </summary>
    public int DerivedCount { get; set; }

    /// <summary>
    /// Count of recommended attribute issues
    /// </summary>
    public int RecommendedCount { get; set; }

    /// <summary>
    /// Gets all attribute issues that are related to mandatory attributes
    /// </summary>
    public ValdetorAttributeIssue[] MandatoryIssues => AttributeIssues.Where(p => p.Attribute != null && p.Attribute.IsMandatory).ToArray();

    /// <summary>
    /// Gets all attribute issues that are related to recommended (non-mandatory, non-derived) attributes
    /// </summary>
    public ValdetorAttributeIssue[] RecommendedIssues => AttributeIssues.Where(p => p.Attribute != null && !p.Attribute.IsMandatory && !p.Attribute.IsDerived).ToArray();

    /// <summary>
    /// Gets all attribute issues that are related to derived attributes
    /// </summary>
    public ValdetorAttributeIssue[] DerivedIssues => AttributeIssues.Where(p => p.Attribute != null && p.Attribute.IsDerived).ToArray();
}
