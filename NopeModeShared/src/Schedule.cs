/*
 * Describes one blocking rule: a block level, the weekdays it covers, what it applies to, and an
 * optional time window. IsActive checks the local clock first against the day flags, then against
 * the window unless the rule is all-day.
 */
using System;

namespace NopeMode.Shared;

public class Schedule
{
    private Guid _id = Guid.NewGuid();
    public Guid Id { get => _id; init => _id = value; }
    public string Name { get; set; } = string.Empty;
    public BlockLevel Level { get; set; } = BlockLevel.Nsfw;
    public Day Days { get; set; } = Day.AllDays;
    public ScheduleApplication AppliesTo { get; set; }

    public TimeOnly Start { get; set; }
    public TimeOnly End { get; set; }
    public bool AllDay { get; set; } = true;

    public bool IsActive
    {
        get
        {
            // Reads the local clock on each access, so the result follows the machine's time zone
            // and can change between reads.
            DateTime now = DateTime.Now;

            // The DayOfWeek are 0-6, where 0 is Sunday
            // The Day Flags are 1-7, where 1 is Monday.
            int dayIndex = ((int)now.DayOfWeek + 6) % 7;
            // Worked example: Sunday is 0, so (0+6)%7 = 6 and 1<<6 = 64, the Sunday flag; Monday
            // is 1, giving 0 and flag 1.
            Day currentDay = (Day)(1 << dayIndex);

            if (!Days.HasFlag(currentDay))return false;
            // With AllDay set, Start and End are never read.
            if (AllDay)return true;

            TimeOnly currentTime = TimeOnly.FromDateTime(now);
            // Both bounds are inclusive; Start equal to End matches only that exact time.
            if (Start <= End)
            {
                // Standard Range (e.g., 09:00 to 17:00)
                return currentTime >= Start && currentTime <= End;
            }
            else
            {
                // Crosses Midnight (e.g., 22:00 to 06:00)
                return currentTime >= Start || currentTime <= End;
            }
        }
    }
}
