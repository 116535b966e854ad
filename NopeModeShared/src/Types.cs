/*
 * Enums for schedules: block levels, weekday flags a schedule combines, and the targets it applies
 * to.
 */
using System;

namespace NopeMode.Shared;

public enum BlockLevel
{
    None,
    Nsfw,
    Whitelist,
    Lockdown
}

[Flags]
public enum Day
{
    None = 0,
    Monday = 1 << 0,    // 1
    Tuesday = 1 << 1,   // 2
    Wednesday = 1 << 2, // 4
    Thursday = 1 << 3,  // 8
    Friday = 1 << 4,    // 16
    Saturday = 1 << 5,  // 32
    Sunday = 1 << 6,    // 64
    /// <summary>
    /// All seven bits set, value 127.
    /// </summary>
    AllDays = Monday | Tuesday | Wednesday | Thursday | Friday | Saturday | Sunday
}

public enum ScheduleApplication
{
    All,
    Android,
    Windows,
    SpecificDevices
}
