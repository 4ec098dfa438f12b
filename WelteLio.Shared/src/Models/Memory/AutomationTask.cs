namespace WelteLio.Shared.Models.Memory;

/// <summary>When an automation runs: its schedule, in the time zone it is given in.</summary>
public class AutomationTask
{
    public ScheduleFrequency Frequency { get; set; } = ScheduleFrequency.Daily;

    /// <summary>The time of day, <c>HH:mm</c>.</summary>
    public string Time { get; set; } = "09:00";

    /// <summary>Every how many minutes (<see cref="ScheduleFrequency.Minutes"/>), 1 to 59.</summary>
    public int IntervalMinutes { get; set; } = 15;

    /// <summary>0 (Sunday) to 6, for <see cref="ScheduleFrequency.Weekly"/>.</summary>
    public int DayOfWeek { get; set; }

    /// <summary>1 to 28, for <see cref="ScheduleFrequency.Monthly"/>.</summary>
    public int DayOfMonth { get; set; } = 1;

    /// <summary>A cron expression, for <see cref="ScheduleFrequency.Custom"/>.</summary>
    public string CustomCron { get; set; } = string.Empty;

    /// <summary>An IANA time zone, e.g. <c>Europe/Berlin</c>.</summary>
    public string Timezone { get; set; } = "UTC";
}
