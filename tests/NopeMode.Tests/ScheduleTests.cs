/*
 * Checks Schedule.IsActive against today's weekday flag and windows set a minute or two around the
 * current time.
 */
using NopeMode.Shared;

namespace NopeMode.Tests;

public class ScheduleTests
{
    /// <summary>
    /// Moves DayOfWeek, where Sunday is 0, so that Monday gets bit 0: Monday (1) gives (1+6)%7 = 0
    /// and flag 1, while Sunday (0) gives 6 and flag 64.
    /// </summary>
    internal static readonly Day Today = (Day)(1 << (((int)DateTime.Now.DayOfWeek + 6) % 7));

    /// <summary>
    /// TimeOnly.AddMinutes wraps around midnight instead of moving to another day.
    /// </summary>
    private static TimeOnly Now(int minutes) => TimeOnly.FromDateTime(DateTime.Now).AddMinutes(minutes);

    public static TheoryData<string, Schedule, bool> Cases => new()
    {
        { "today, all day", new Schedule { Days = Today, AllDay = true }, true },
        { "another day only", new Schedule { Days = Day.AllDays & ~Today, AllDay = true }, false },
        { "no day", new Schedule { Days = Day.None, AllDay = true }, false },
        { "window holding now", new Schedule { Days = Today, AllDay = false, Start = Now(-1), End = Now(1) }, true },
        { "window later today", new Schedule { Days = Today, AllDay = false, Start = Now(1), End = Now(2) }, false },
        // Start after End runs past midnight, so it holds every time but the minute between.
        { "window past midnight", new Schedule { Days = Today, AllDay = false, Start = Now(-1), End = Now(-2) }, true },
    };

    [Theory]
    [MemberData(nameof(Cases))]
    public void IsActive_FollowsDayAndWindow(string name, Schedule schedule, bool expected)
    {
        Assert.True(schedule.IsActive == expected, name);
    }
}
