/*
 * Pairs a shown label with a date period; as a record, equality compares both properties.
 */
namespace valdetor.BlockViews.CommonViews.LogOverview;

using valdetor.Engine.FilterAndCalculator.Calculators;

public record DatePeriodSelectionObject
    {
    public string DisplayName { get; set; }

	public DatePeriodEnum DatePeriod { get; set; }
    }
