/*
 * Computes ROI figures in code so function calls return exact arithmetic rather than
 * model-generated numbers. Each function is stateless: it validates one input, computes, rounds,
 * and serializes an anonymous object holding the inputs, rounded results and a one-line Summary.
 * Validation failures return a plain "Error:" string instead of JSON.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.PiInfo.Plugins;

/// <summary>
/// Semantic Kernel plugin for ROI calculations.
/// Provides structured calculation functions to prevent LLM hallucination of financial figures.
/// </summary>
public class RoiCalculatorPlugin
{
    [KernelFunction("calculate_roi")]
    [Description("Calculate ROI percentage, payback period, and net value over a specified number of years.")]
    public string CalculateRoi(
        [Description("Total annual savings in dollars")] double annualSavings,
        [Description("Total implementation cost in dollars")] double implementationCost,
        [Description("Number of years to calculate ROI over (default 3)")] int years = 3)
    {
        // Rejecting zero keeps the ROI division finite; annualSavings and years are not checked.
        if (implementationCost <= 0)
        {
            return "Error: Implementation cost must be greater than zero.";
        }

        // Example: 50,000 savings, 100,000 cost, 3 years gives total 150,000, net 50,000, ROI 50%
        // and payback 24 months; payback depends only on the annual rate, not on years.
        var totalSavings = annualSavings * years;
        var netValue = totalSavings - implementationCost;
        var roiPercent = (netValue / implementationCost) * 100;
        // Zero or negative savings never pay back, so payback becomes positive infinity instead of
        // a division by zero or a negative month count.
        var paybackMonths = annualSavings > 0
            ? (implementationCost / annualSavings) * 12
            : double.PositiveInfinity;

        // Summary formats the unrounded values with F1 and N0, which follow the current culture.
        var result = new
        {
            AnnualSavings = annualSavings,
            ImplementationCost = implementationCost,
            Years = years,
            TotalSavings = totalSavings,
            NetValue = netValue,
            ROIPercent = Math.Round(roiPercent, 1),
            PaybackMonths = Math.Round(paybackMonths, 1),
            Summary = $"{years}-year ROI: {roiPercent:F1}% | Net value: ${netValue:N0} | Payback: {paybackMonths:F1} months"
        };

        // AllowNamedFloatingPointLiterals lets an infinite payback serialize as the string
        // "Infinity"; the default options throw on non-finite doubles.
        return JsonSerializer.Serialize(result, new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        });
    }

    [KernelFunction("estimate_savings")]
    [Description("Estimate annual savings from applying an improvement percentage to a current cost.")]
    public string EstimateSavings(
        [Description("Current annual cost in dollars")] double currentCost,
        [Description("Expected improvement percentage (e.g., 30 for 30%)")] double improvementPercentage)
    {
        // The range is inclusive, so 0 and 100 pass; currentCost is not checked.
        if (improvementPercentage < 0 || improvementPercentage > 100)
        {
            return "Error: Improvement percentage must be between 0 and 100.";
        }

        // Example: 200,000 at 30 gives 60,000 savings and a new cost of 140,000.
        var savings = currentCost * (improvementPercentage / 100);

        var result = new
        {
            CurrentCost = currentCost,
            ImprovementPercentage = improvementPercentage,
            EstimatedSavings = Math.Round(savings, 2),
            NewCost = Math.Round(currentCost - savings, 2),
            Summary = $"A {improvementPercentage}% improvement on ${currentCost:N0} yields ${savings:N0} annual savings"
        };

        return JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });
    }

    [KernelFunction("calculate_payback_period")]
    [Description("Calculate the number of months to break even on an investment.")]
    public string CalculatePaybackPeriod(
        [Description("Total implementation cost in dollars")] double implementationCost,
        [Description("Monthly savings in dollars")] double monthlySavings)
    {
        // Only the divisor is checked; implementationCost can be any value.
        if (monthlySavings <= 0)
        {
            return "Error: Monthly savings must be greater than zero.";
        }

        // Example: 120,000 over 10,000 a month gives 12.0 months, or 1.0 years.
        var paybackMonths = implementationCost / monthlySavings;

        var result = new
        {
            ImplementationCost = implementationCost,
            MonthlySavings = monthlySavings,
            PaybackMonths = Math.Round(paybackMonths, 1),
            PaybackYears = Math.Round(paybackMonths / 12, 1),
            Summary = $"Payback period: {paybackMonths:F1} months ({paybackMonths/12:F1} years)"
        };

        return JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });
    }

    [KernelFunction("estimate_fte_savings")]
    [Description("Convert manual effort reduction to dollar savings.")]
    public string EstimateFteSavings(
        [Description("Hours of manual effort per week that could be saved")] double hoursPerWeek,
        [Description("Fully loaded hourly rate in dollars (default $50)")] double hourlyRate = 50)
    {
        // Uses 52 weeks a year and 40 hours per FTE: 10 hours/week at $50 gives 520 hours, $26,000
        // a year and 0.25 FTE; no input is validated.
        var annualHours = hoursPerWeek * 52;
        var annualSavings = annualHours * hourlyRate;
        var fte = hoursPerWeek / 40;

        var result = new
        {
            HoursPerWeek = hoursPerWeek,
            HourlyRate = hourlyRate,
            AnnualHoursSaved = annualHours,
            AnnualSavings = Math.Round(annualSavings, 2),
            FTEEquivalent = Math.Round(fte, 2),
            Summary = $"Saving {hoursPerWeek} hours/week ({fte:F2} FTE) = ${annualSavings:N0}/year at ${hourlyRate}/hour"
        };

        return JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });
    }
}
