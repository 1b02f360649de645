using valdetor.Engine.Helpers;
using valdetor.Engine.SuperMath;

namespace valdetor.Tests.EngineCore;

public class SuperMathTests
{
    [Fact]
    public void FullRangeHistogramCountsEveryValueInItsBin()
    {
        var values = new double[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 10 };

        var bins = HistogramHelper.CalculateHistogram(values, 5, CalculationModeEnum.FullRange, 0, 0);

        Assert.Equal(2, bins.BinWidth);
        Assert.Equal(new double[] { 2, 2, 2, 2, 4 }, bins.Bins);
        Assert.Equal(0, bins.TooHighCount + bins.TooLowCount);
        Assert.Equal(values.Length, bins.SumBinValues());
    }

    [Fact]
    public void HistogramCarriesTheStatisticsOfItsValues()
    {
        var bins = HistogramHelper.CalculateHistogram(new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }, 4, CalculationModeEnum.FullRange, 0, 0);

        Assert.Equal(5, bins.Mean, 10);
        Assert.Equal(4.5, bins.Median, 10);
        Assert.Equal(Math.Sqrt(32.0 / 7), bins.Stdev, 10);
        Assert.True(bins.Skewness > 0, "the long tail is on the high side");
    }

    [Fact]
    public void ManualRangeSendsOutsideValuesToTheTooLowAndTooHighCounts()
    {
        var bins = HistogramHelper.CalculateHistogram(new double[] { -1, 0, 5, 9.9, 10, 12 }, 2, CalculationModeEnum.Manual, 0, 10);

        Assert.Equal(new double[] { 1, 2 }, bins.Bins);
        Assert.Equal(1, bins.TooLowCount);
        Assert.Equal(2, bins.TooHighCount);
    }

    [Fact]
    public void AutoRangeWithNegativeValuesLosesNoneBelowTheRoundedMinimum()
    {
        var values = Enumerable.Range(0, 101).Select(i => -7.0 + i).ToArray();

        var bins = HistogramHelper.CalculateHistogram(values, 10, CalculationModeEnum.Automatic, 0, 0);

        Assert.True(bins.MinValue <= -7, $"the range starts at {bins.MinValue}");
        Assert.Equal(0, bins.TooLowCount);
    }

    [Fact]
    public void DurationHistogramPicksTheUnitOfItsBinWidth()
    {
        var durations = Enumerable.Range(0, 50).Select(i => TimeSpan.FromHours(i)).ToArray();

        var bins = HistogramHelper.CalculateHistogram(durations, 5, CalculationModeEnum.FullRange, 0, 0, TimeSpanDurationTypeEnum.Automatic);

        Assert.Equal(TimeSpanDurationTypeEnum.Hours, bins.TimespanDurationType);
        Assert.Equal(49, bins.MaxValue, 10);
    }

    [Fact]
    public void SlopeSkipsMissingValuesButKeepsTheirPlace()
    {
        var result = LinearRegression.CalculateSlope(new double?[] { 1, null, 3, 4 });

        Assert.True(result.CouldBeCalculated);
        Assert.Equal(1, result.Slope, 10);
        Assert.Equal(1, result.Intercept, 10);
    }

    [Fact]
    public void RegressionFitsTheLeastSquaresLine()
    {
        var result = LinearRegression.CalculateRegression(new double[] { 0, 1, 2, 3 }, new double[] { 1, 2, 2, 5 }, RegressionMethod.SimpleLinearRegression);

        Assert.Equal(1.2, result.Slope, 10);
        Assert.Equal(0.7, result.Intercept, 10);
    }

    [Fact]
    public void SlopeOfNoValuesCannotBeCalculated()
    {
        Assert.False(LinearRegression.CalculateSlope(new double?[] { null, null }).CouldBeCalculated);
        Assert.False(LinearRegression.CalculateSlope(new double?[] { 4 }).CouldBeCalculated);
    }

    [Fact]
    public void DurationUnitSpelledAnotherWayConvertsTheSame()
    {
        var values = new TimeSpan?[] { TimeSpan.FromDays(3), null, TimeSpan.FromDays(45) };

        Assert.Equal(new[] { 3.0, 45.0 }, DurationHelper.ConvertToValues(values, TimeSpanDurationTypeEnum.Day));
        Assert.Equal(new[] { 0.1, 1.5 }, DurationHelper.ConvertToValues(values, TimeSpanDurationTypeEnum.months));
        Assert.Null(DurationHelper.ConvertToValues(values, TimeSpanDurationTypeEnum.Automatic));
        Assert.Equal("Days", TimeSpanDurationTypeEnum.days.ToString());
        Assert.Equal("Average", EnumAggregateFunction.MEAN.ToString());
    }
}
