using System;
using System.Collections.Generic;
using System.Linq;

public static class DateRangeHelper
{
    /// <summary>
    /// Both methods throw ArgumentException on a null or empty list, and any other method value
    /// also throws.
    /// </summary>
    public static (DateTime startDate, DateTime endDate) GetActiveDateRange(List<DateTime> dates, ActiveRangeMethodEnum method )
    {
        switch (method)
        {
            case ActiveRangeMethodEnum.Threshold:
                return GetActiveDateRangeByThreshold(dates);
            case ActiveRangeMethodEnum.Percentile:
                return GetActiveDateRangeByPercentile(dates);
            default:
                throw new ArgumentException("Invalid active range method specified.");
        }
    }

    /// <summary>
    /// This method implements a threshold based logic to get the dates that includes the majority of transactions by
    /// identifying periods where high number of cases started
    /// </summary>
    /// <param name="dates"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    private static (DateTime startDate, DateTime endDate) GetActiveDateRangeByThreshold(List<DateTime> dates)
    {
        if (dates == null || dates.Count == 0)
        {
            throw new ArgumentException("The list of dates cannot be null or empty.", nameof(dates));
        }

        // Step 1: Create a time series dataset
        var dailyCounts = dates
            .GroupBy(d => d.Date) // Group by date (ignoring time)
            .Select(g => new { Date = g.Key, Count = g.Count() }) // Count number of occurrences for each date
            .OrderBy(x => x.Date) // Sort by date
            .ToList();

        // Step 2: Determine the threshold count for "high transactions"
        var averageCount = dailyCounts.Average(x => x.Count);
        // A day counts as active when it has at least a quarter of the mean daily count; e.g.
        // counts 1, 8, 12 give mean 7 and threshold 1.75, so the 1-count day is trimmed.
        var threshold = 0.25 * averageCount; // Set the threshold to 25% of the average daily count

        // Step 3: Analyze the time series to find the active range
        var startDate = dailyCounts.First().Date; // Default to the first date
        // Scans forward for the first active day; the mean is never below the smallest count, so
        // some day always passes and the default is only a fallback.
        foreach (var day in dailyCounts)
        {
            if (day.Count >= threshold)
            {
                startDate = day.Date;
                break;
            }
        }

        var endDate = dailyCounts.Last().Date; // Default to the last date
        // Scans backward for the last active day, so only quiet days at the two ends are dropped
        // and quiet days in the middle stay inside the range.
        for (var i = dailyCounts.Count - 1; i >= 0; i--)
        {
            if (dailyCounts[i].Count >= threshold)
            {
                endDate = dailyCounts[i].Date;
                break;
            }
        }

        // Step 4: Return the active date range
        return (startDate, endDate);
    }

    /// <summary>
    /// This method calculates the active date range by using a percentile-based approach where the 90% middle of the date
    /// range is selected
    /// </summary>
    /// <param name="dates"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    private static (DateTime startDate, DateTime endDate) GetActiveDateRangeByPercentile(List<DateTime> dates)
    {
        if (dates == null || dates.Count == 0)
        {
            throw new ArgumentException("The list of dates cannot be null or empty.", nameof(dates));
        }

        // Step 1: Sort the dates
        var sortedDates = dates.OrderBy(d => d).ToList();

        // Step 2: Calculate the 5th percentile (oldest date)
        var startDate = GetPercentileDate(sortedDates, 5.0 / 100);

        // Step 3: Calculate the 95th percentile (most recent date)
        var endDate = GetPercentileDate(sortedDates, 95.0 / 100);

        // Return the calculated active date range
        return (startDate, endDate);
    }

    // Helper method to calculate the date at a specific percentile
    private static DateTime GetPercentileDate(List<DateTime> sortedDates, double percentile)
    {
        // Takes the nearest rank at or below, without interpolation; with 21 dates the 5% index is
        // floor(0.05*20)=1 and the 95% index is floor(0.95*20)=19.
        var index = (int)Math.Floor(percentile * (sortedDates.Count - 1));
        return sortedDates[index];
    }
}
