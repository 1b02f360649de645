using System.IO;
using valdetor.Engine.Python;
using valdetor.Engine.Scheduler;

namespace valdetor.Tests.Enrichment;

public class PythonAndSchedulerTests
{
    [Fact]
    public async Task PythonScriptRunsLocallyOnASmallTable()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            File.WriteAllText(Path.Combine(dir, "in.csv"), "case,amount\nC1,10\nC2,32\n");
            File.WriteAllText(Path.Combine(dir, "total.py"),
                "import csv\nrows = list(csv.DictReader(open('in.csv')))\n" +
                "open('out.csv', 'w').write('total\\n%d\\n' % sum(int(r['amount']) for r in rows))\nprint(len(rows))\n");

            var result = await new PythonRunner("LOCAL=python3").RunScriptAsync("total.py", dir);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal("2", result.Stdout.Trim());
            Assert.Equal("total\n42\n", File.ReadAllText(Path.Combine(dir, "out.csv")));

            File.WriteAllText(Path.Combine(dir, "fail.py"), "raise ValueError('bad table')\n");
            var failed = await new PythonRunner("LOCAL=python3").RunScriptAsync("fail.py", dir);
            Assert.False(failed.Success);
            Assert.Contains("bad table", failed.ErrorMessage);
        }
        finally { Directory.Delete(dir, true); }
    }
}

public class SchedulerTests
{
    // Monday 6 May 2024.
    private static readonly DateTime Monday = new(2024, 5, 6);

    [Fact]
    public void DailyJobIsDueAtItsTimeOnItsDaysOnly()
    {
        var scheduler = valdetor.Engine.Scheduler.Helpers.SchedulerFactory.Generate(nameof(DailyScheduler),
            "{\"TimeOfDay\":\"09:30:00\",\"Days\":[1,3]}");

        // Before 09:30 on Monday the job falls due the same morning (seconds dropped).
        Assert.Equal(Monday.AddHours(9.5), scheduler.CalculateNextScheduledTime(Monday.AddHours(8).AddSeconds(42)));
        // At 09:30 it has run, so the next run is Wednesday; Tuesday is not one of its days.
        Assert.Equal(Monday.AddDays(2).AddHours(9.5), scheduler.CalculateNextScheduledTime(Monday.AddHours(9.5)));
        Assert.Throws<ArgumentException>(() => valdetor.Engine.Scheduler.Helpers.SchedulerFactory.Generate("NoSuchScheduler"));
    }

    [Fact]
    public void LastDayJobLaterInTheDayStillRunsAtThisMonthsEnd()
    {
        var scheduler = new MonthlyScheduler { IncludeLastDayOfMonth = true, TimeOfDay = new TimeOnly(9, 0) };

        Assert.Equal(new DateTime(2024, 5, 31, 9, 0, 0), scheduler.CalculateNextScheduledTime(Monday.AddHours(10)));
    }

    [Fact]
    public void MinuteJobOutsideItsWindowWaitsForTheNextStart()
    {
        var scheduler = new MinuteScheduler { IntervalMinutes = 30, StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(17) };

        Assert.Equal(Monday.AddHours(10.5), scheduler.CalculateNextScheduledTime(Monday.AddHours(10)));
        Assert.Equal(Monday.AddDays(1).AddHours(8), scheduler.CalculateNextScheduledTime(Monday.AddHours(16).AddMinutes(50)));
        Assert.Throws<ArgumentOutOfRangeException>(() => scheduler.IntervalMinutes = 61);
    }
}
