/*
 * Builds a markdown business case from eleven caller-supplied strings and exposes it to Semantic
 * Kernel as a kernel function, so the model can call it with values gathered during the workflow.
 * Every argument is inserted into the text as given. The only processing is that the pain points
 * are split into bullets. The finished markdown is stored in GeneratedDocument and passed to any
 * OnDocumentGenerated subscribers. The model only receives a short confirmation string, so the
 * host reads the document through the property or the event, not from the chat reply.
 */
using System;
using System.ComponentModel;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.PiInfo.Plugins;

/// <summary>
/// Plugin for generating business case documents from workflow data.
/// </summary>
public class BusinessCaseDocumentPlugin
{
    /// <summary>
    /// Event raised when a document is generated.
    /// </summary>
    public event Action<string>? OnDocumentGenerated;

    /// <summary>
    /// The most recently generated document.
    /// </summary>
    public string? GeneratedDocument { get; private set; }

    /// <summary>
    /// Generates a business case document (markdown) from collected data.
    /// </summary>
    [KernelFunction("generate_business_case_document")]
    [Description("Generate a complete business case document in markdown format using all the collected data from the workflow.")]
    public string GenerateBusinessCaseDocument(
        [Description("Process area (e.g., Accounts Payable)")] string processArea,
        [Description("Industry (e.g., Manufacturing)")] string industry,
        [Description("Company size description")] string companySize,
        [Description("Current pain points (comma-separated or paragraph)")] string painPoints,
        [Description("Current estimated annual cost of inefficiency")] string currentAnnualCost,
        [Description("Projected annual savings")] string projectedAnnualSavings,
        [Description("Implementation cost estimate")] string implementationCost,
        [Description("Payback period in months")] string paybackPeriodMonths,
        [Description("3-year ROI percentage")] string threeYearRoi,
        [Description("Projected cycle time reduction (e.g., 30-50%)")] string cycleTimeReduction,
        [Description("Projected rework reduction (e.g., 35-55%)")] string reworkReduction)
    {
        // All sections are appended to one builder in a fixed order, and each AppendLine ends with
        // Environment.NewLine.
        var doc = new System.Text.StringBuilder();

        doc.AppendLine("# Business Case: Process Mining for " + processArea);
        doc.AppendLine();
        doc.AppendLine($"**Prepared for:** {companySize} {industry} organization");
        // Uses the local clock and the current culture's month name, so the header date depends on
        // the machine running the kernel.
        doc.AppendLine($"**Date:** {DateTime.Now:MMMM dd, yyyy}");
        doc.AppendLine();
        doc.AppendLine("---");
        doc.AppendLine();

        doc.AppendLine("## Executive Summary");
        doc.AppendLine();
        // These sentences are separate lines with no blank line between them, so markdown renders
        // them as one paragraph; the trailing spaces keep the words apart when the lines are
        // joined.
        doc.AppendLine($"This business case recommends implementing process mining technology for the **{processArea}** process. ");
        doc.AppendLine($"Based on industry benchmarks for {industry} organizations, process mining can deliver ");
        doc.AppendLine($"**{cycleTimeReduction}** cycle time reduction and **{reworkReduction}** rework reduction, ");
        doc.AppendLine($"resulting in projected annual savings of **{projectedAnnualSavings}**.");
        doc.AppendLine();
        doc.AppendLine($"With an estimated implementation cost of **{implementationCost}**, the investment achieves ");
        // The word months is appended here and again in the financial table and the
        // recommendation, so the argument is expected to be a bare number: "8" renders as "8
        // months".
        doc.AppendLine($"payback in **{paybackPeriodMonths} months** with a **{threeYearRoi}** return over three years.");
        doc.AppendLine();

        doc.AppendLine("## Current State Analysis");
        doc.AppendLine();
        doc.AppendLine($"### Process: {processArea}");
        doc.AppendLine($"### Industry: {industry}");
        doc.AppendLine($"### Organization Size: {companySize}");
        doc.AppendLine();
        doc.AppendLine("### Identified Pain Points");
        doc.AppendLine();
        // Splits on commas and newlines and drops empty pieces, so "Late payments, duplicate
        // invoices\nManual matching" gives three bullets. A comma inside one pain point splits it
        // in two. A piece made only of spaces, as in "a, ,b", is not empty, survives the split,
        // and becomes a bare "- " bullet after Trim. Trim also removes the '\r' left by CRLF
        // input. A null painPoints throws here.
        foreach (var point in painPoints.Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            doc.AppendLine($"- {point.Trim()}");
        }
        doc.AppendLine();
        doc.AppendLine($"### Estimated Annual Cost of Inefficiency: {currentAnnualCost}");
        doc.AppendLine();

        doc.AppendLine("## Proposed Solution");
        doc.AppendLine();
        doc.AppendLine("Implement process mining to gain end-to-end visibility into the " + processArea + " process. ");
        doc.AppendLine("Process mining uses event log data from existing systems to automatically discover, monitor, ");
        doc.AppendLine("and improve real processes by extracting knowledge from event logs.");
        doc.AppendLine();
        doc.AppendLine("### Key Capabilities");
        doc.AppendLine();
        doc.AppendLine("- **Process Discovery**: Automatically map the actual process flow from system data");
        doc.AppendLine("- **Conformance Checking**: Compare actual process execution against intended design");
        doc.AppendLine("- **Performance Analysis**: Identify bottlenecks, delays, and inefficiencies");
        doc.AppendLine("- **Root Cause Analysis**: Understand why deviations and issues occur");
        doc.AppendLine("- **Continuous Monitoring**: Track process KPIs and alert on deviations");
        doc.AppendLine();

        doc.AppendLine("## Projected Improvements");
        doc.AppendLine();
        doc.AppendLine("| Metric | Current | Projected Improvement |");
        doc.AppendLine("|--------|---------|----------------------|");
        // Values are placed into table cells verbatim, so an argument containing '|' adds columns
        // to its row.
        doc.AppendLine($"| Cycle Time | Baseline | {cycleTimeReduction} reduction |");
        doc.AppendLine($"| Rework Rate | Baseline | {reworkReduction} reduction |");
        doc.AppendLine($"| Annual Cost | {currentAnnualCost} | {projectedAnnualSavings} savings |");
        doc.AppendLine();
        // The footnote reuses industry and processArea; everything else in the sections below is
        // fixed text except the interpolated financial values.
        doc.AppendLine("*Projections based on industry benchmarks for " + industry + " " + processArea + " processes.*");
        doc.AppendLine();

        doc.AppendLine("## Financial Analysis");
        doc.AppendLine();
        doc.AppendLine("| Metric | Value |");
        doc.AppendLine("|--------|-------|");
        doc.AppendLine($"| Implementation Cost | {implementationCost} |");
        doc.AppendLine($"| Annual Savings | {projectedAnnualSavings} |");
        doc.AppendLine($"| Payback Period | {paybackPeriodMonths} months |");
        doc.AppendLine($"| 3-Year ROI | {threeYearRoi} |");
        doc.AppendLine();

        // The timeline, risk table and next steps are constant and do not vary with any argument.
        doc.AppendLine("## Implementation Timeline");
        doc.AppendLine();
        doc.AppendLine("| Phase | Duration | Activities |");
        doc.AppendLine("|-------|----------|------------|");
        doc.AppendLine("| Phase 1: Setup | Weeks 1-2 | Data connection, initial process discovery |");
        doc.AppendLine("| Phase 2: Analysis | Weeks 3-4 | Deep analysis, root cause identification |");
        doc.AppendLine("| Phase 3: Optimization | Weeks 5-8 | Implement improvements, monitor results |");
        doc.AppendLine("| Phase 4: Scale | Weeks 9-12 | Expand to additional processes, continuous monitoring |");
        doc.AppendLine();

        doc.AppendLine("## Risk Factors and Mitigation");
        doc.AppendLine();
        doc.AppendLine("| Risk | Likelihood | Impact | Mitigation |");
        doc.AppendLine("|------|-----------|--------|------------|");
        doc.AppendLine("| Data quality issues | Medium | High | Start with data assessment, iterative improvement |");
        doc.AppendLine("| Change resistance | Medium | Medium | Executive sponsorship, stakeholder engagement |");
        doc.AppendLine("| Lower than projected savings | Low | Medium | Conservative estimates used, regular progress tracking |");
        doc.AppendLine("| Technical integration challenges | Low | Low | Standard connectors available for most ERP systems |");
        doc.AppendLine();

        doc.AppendLine("## Recommendation");
        doc.AppendLine();
        doc.AppendLine("Based on the analysis above, we recommend proceeding with process mining implementation ");
        doc.AppendLine($"for the {processArea} process. The projected ROI of {threeYearRoi} over three years ");
        doc.AppendLine($"with a {paybackPeriodMonths}-month payback period represents a strong return on investment ");
        doc.AppendLine("with manageable risk.");
        doc.AppendLine();
        doc.AppendLine("### Recommended Next Steps");
        doc.AppendLine();
        doc.AppendLine("1. Secure executive sponsorship and budget approval");
        doc.AppendLine("2. Identify the project team and process owner");
        doc.AppendLine("3. Begin data source assessment and connection planning");
        doc.AppendLine("4. Schedule kickoff meeting with implementation partner");
        doc.AppendLine();
        doc.AppendLine("---");
        doc.AppendLine("*This business case was generated using valdetor PI Info AI Teammate.*");

        // The property is set before the event is raised, so a handler that reads
        // GeneratedDocument sees the new text. With no subscribers the null-conditional call does
        // nothing. An exception from a handler propagates out before the return, after the
        // property has already been updated.
        var result = doc.ToString();
        GeneratedDocument = result;
        OnDocumentGenerated?.Invoke(result);

        // The model receives only this fixed summary, whatever the inputs; the markdown itself
        // leaves through GeneratedDocument and the event.
        return "Business case document generated successfully. The document contains: Executive Summary, Current State Analysis, Proposed Solution, Projected Improvements, Financial Analysis, Implementation Timeline, Risk Factors, and Recommendation.";
    }
}
