using Cronos;
using WelteLio.Shared.Models.Memory;

namespace WelteLio.Shared.Automations;

/// <summary>
/// Turns a when-definition into the cron expression the scheduler runs, and
/// answers the questions a schedule is asked: what does it mean in words, is
/// it valid, and when does it next fire.
///
/// The conversion is deterministic and does no I/O, so the scheduler and the
/// form that previews a schedule cannot disagree about a run time.
/// </summary>
public static class AutomationSchedule
{
	/// <summary>
	/// The index is the cron day-of-week number, so DayOfWeek 0 is Sunday and 6 is Saturday.
	/// </summary>
	public static readonly string[] DayNames =
	[
		"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday"
	];

	/// <summary>
	/// The five-field cron expression the scheduler executes: minute hour
	/// day-of-month month day-of-week, in the automation's own time zone.
	/// For Custom frequency this is the author's expression.
	/// </summary>
	public static string ToCron(AutomationTask task)
	{
		(int hour, int minute) = ParseTime(task.Time);

		return task.Frequency switch
		{
			ScheduleFrequency.Minutes => $"*/{Math.Clamp(task.IntervalMinutes, 1, 59)} * * * *",
			ScheduleFrequency.Hourly => $"{minute} * * * *",
			ScheduleFrequency.Daily => $"{minute} {hour} * * *",
			ScheduleFrequency.Weekdays => $"{minute} {hour} * * 1-5",
			ScheduleFrequency.Weekly => $"{minute} {hour} * * {task.DayOfWeek}",
			ScheduleFrequency.Monthly => $"{minute} {hour} {task.DayOfMonth} * *",
			_ => task.CustomCron.Trim()
		};
	}

	/// <summary>
	/// The schedule in words, for listings: "Monday to Friday at 08:00
	/// (Europe/Berlin)". Reads the structured fields, so Custom shows its
	/// expression rather than pretending to understand one.
	/// </summary>
	public static string Describe(AutomationTask task)
	{
		(int hour, int minute) = ParseTime(task.Time);
		string at = $"{hour:00}:{minute:00}";

		// The Weekly day is clamped only so that indexing cannot throw; Validate is what rejects
		// the value.
		string when = task.Frequency switch
		{
			ScheduleFrequency.Minutes => $"Every {task.IntervalMinutes} minutes",
			ScheduleFrequency.Hourly => $"Every hour at minute {minute:00}",
			ScheduleFrequency.Daily => $"Every day at {at}",
			ScheduleFrequency.Weekdays => $"Monday to Friday at {at}",
			ScheduleFrequency.Weekly => $"Every {DayNames[Math.Clamp(task.DayOfWeek, 0, 6)]} at {at}",
			ScheduleFrequency.Monthly => $"On day {task.DayOfMonth} of every month at {at}",
			_ => $"Custom: {task.CustomCron.Trim()}"
		};

		return $"{when} ({task.Timezone})";
	}

	/// <summary>
	/// Null when the schedule is runnable, otherwise why it is not. Checks
	/// what <see cref="ToCron"/> cannot: the expression must parse, the time
	/// zone must exist, and the schedule must not be denser than a run can
	/// plausibly be.
	/// </summary>
	public static string? Validate(AutomationTask task)
	{
		// The zone is checked first, and a missing zone fails before any other field is looked at.
		if (TimeZoneOrNull(task.Timezone) is null)
		{
			return $"Unknown time zone '{task.Timezone}'.";
		}

		switch (task.Frequency)
		{
			// Hourly uses only the minute but still needs a full HH:mm value. Minutes and Custom
			// ignore Time.
			case not (ScheduleFrequency.Minutes or ScheduleFrequency.Custom)
				when !TimeOnly.TryParseExact(task.Time, "HH:mm", out _):
				return "The time must be given as HH:mm.";
			case ScheduleFrequency.Minutes when task.IntervalMinutes is < 1 or > 59:
				return "The interval must be 1 to 59 minutes.";
			case ScheduleFrequency.Weekly when task.DayOfWeek is < 0 or > 6:
				return "The day of the week must be 0 (Sunday) to 6 (Saturday).";
			// Days above 28 are refused so that the day exists in every month, February included.
			case ScheduleFrequency.Monthly when task.DayOfMonth is < 1 or > 28:
				return "The day of the month must be 1 to 28.";
		}

		CronExpression expression;

		try
		{
			// A Custom expression is checked only here. Cronos's default format is five fields, so
			// an expression with a seconds field fails.
			expression = CronExpression.Parse(ToCron(task));
		}
		catch (CronFormatException)
		{
			return "The cron expression needs five fields (minute hour day-of-month month day-of-week) and valid values.";
		}

		TimeZoneInfo zone = TimeZoneOrNull(task.Timezone)!;
		// A fixed starting instant makes the result independent of the clock, so the same task
		// always validates the same way.
		DateTime cursor = new(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		DateTime? next = expression.GetNextOccurrence(cursor, zone);

		// A flood guard: a schedule firing more often than a run can finish
		// would pile runs up behind itself. The check samples five
		// occurrences rather than reasoning about the expression, so it holds
		// for whatever the author wrote.
		for (int i = 0; i < 5 && next.HasValue; i++)
		{
			DateTime? following = expression.GetNextOccurrence(next.Value, zone);

			// An expression with no later occurrence stops the sampling and counts as valid.
			if (following is null)
			{
				break;
			}

			if (following.Value - next.Value < TimeSpan.FromMinutes(5))
			{
				return "It would run more often than every 5 minutes.";
			}

			next = following;
		}

		return null;
	}

	/// <summary>
	/// The first run strictly after the given instant, or null when there is
	/// none (an expression that can never match) or the task is not valid.
	/// </summary>
	public static DateTime? NextAfter(AutomationTask task, DateTime after)
	{
		TimeZoneInfo? zone = TimeZoneOrNull(task.Timezone);

		if (zone is null)
		{
			return null;
		}

		try
		{
			// The instant is relabelled as UTC, not converted, because Cronos requires UTC input.
			// The starting instant itself is excluded, and the result is in UTC.
			return CronExpression.Parse(ToCron(task)).GetNextOccurrence(
				DateTime.SpecifyKind(after, DateTimeKind.Utc),
				zone);
		}
		catch (CronFormatException)
		{
			return null;
		}
	}

	/// <summary>
	/// The next runs after the given instant, in order -- at most
	/// <paramref name="count"/> of them, fewer when schedule ends.
	/// </summary>
	public static IReadOnlyList<DateTime> Upcoming(AutomationTask task, DateTime after, int count)
	{
		List<DateTime> runs = [];
		DateTime cursor = after;

		// Each result becomes the next cursor, and NextAfter excludes its own start, so no run
		// repeats. A count of zero or less returns an empty list.
		while (runs.Count < count && NextAfter(task, cursor) is DateTime next)
		{
			runs.Add(next);
			cursor = next;
		}

		return runs;
	}

	/// <summary>
	/// Falling back to midnight keeps ToCron total; Validate reports the bad format separately.
	/// </summary>
	private static (int Hour, int Minute) ParseTime(string time) =>
		TimeOnly.TryParseExact(time, "HH:mm", out TimeOnly at)
			? (at.Hour, at.Minute)
			: (0, 0);

	/// <summary>
	/// Only these two exceptions become null. A null id still throws.
	/// </summary>
	private static TimeZoneInfo? TimeZoneOrNull(string id)
	{
		try
		{
			return TimeZoneInfo.FindSystemTimeZoneById(id);
		}
		catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
		{
			return null;
		}
	}
}
