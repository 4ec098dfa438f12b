/*
 * Translates automation task definitions and run records between the shared model and the gRPC
 * messages, in both directions. Scalars copy across unchanged. Enums travel as their ToString
 * names and are read back with Enum.TryParse. Instants pass through Iso and ParseUtc, which share
 * the rule that an empty string means no value. A bad frequency or run status throws
 * ArgumentException, while a bad notify setting falls back to Always and a bad last-run status
 * becomes null.
 */
using WelteLio.Shared.Models.Memory;
using G = WelteLio.Grpc;

namespace WelteLio.Shared.Automations;

/// <summary>
/// Converts the background scheduler's automation model to and from its wire
/// form. One pair of functions for every automation, so a definition and a
/// run record always cross the boundary the same way.
///
/// Enums travel as their names rather than numbers. An unknown frequency or
/// run status is rejected rather than guessed.
/// </summary>
public static class AutomationMapping
{
	/// <summary>
	/// A server definition in wire form.
	/// </summary>
	public static G.GrpcAutomationTask ToGrpc(AutomationTask task)
	{
		// Nullable instants such as NextRunAt and LastRunAt become empty strings through Iso
		// rather than null.
		G.GrpcAutomationTask grpcTask = new()
		{
			Id = task.Id,
			OwnerUserId = task.OwnerUserId,
			Name = task.Name,
			Prompt = task.Prompt,
			Enabled = task.Enabled,
			IsDraft = task.IsDraft,
			Frequency = task.Frequency.ToString(),
			DayOfWeek = task.DayOfWeek,
			DayOfMonth = task.DayOfMonth,
			IntervalMinutes = task.IntervalMinutes,
			Time = task.Time,
			CustomCron = task.CustomCron,
			Timezone = task.Timezone,
			Cron = task.Cron,
			NextRunAt = Iso(task.NextRunAt),
			TimelineId = task.TimelineId,
			MaxMailChanges = task.MaxMailChanges,
			MaxIterations = task.MaxIterations,
			TimeoutMinutes = task.TimeoutMinutes,
			NotifyOn = task.NotifyOn.ToString(),
			LastRunAt = Iso(task.LastRunAt),
			// A task that has never run travels as an empty string.
			LastRunStatus = task.LastRunStatus?.ToString() ?? string.Empty,
			LastRunSummary = task.LastRunSummary,
			LastRunDeclined = task.LastRunDeclined,
			CreatedAt = Iso(task.CreatedAt),
			UpdatedAt = Iso(task.UpdatedAt)
		};

		// Repeated message fields have no setter, so these lists are appended after construction;
		// the run mapping below fills its list through a collection initializer instead.
		grpcTask.Tools.Add(task.Tools);
		grpcTask.NodeIds.Add(task.NodeIds);
		grpcTask.AppProxyIds.Add(task.AppProxyIds);
		grpcTask.MailAccounts.Add(task.MailAccounts);
		// Each rule is copied field by field into a new wire rule, and Select keeps the list's
		// order.
		grpcTask.Rules.Add(task.Rules.Select(r => new G.GrpcAutomationRule
		{
			Tool = r.Tool,
			Target = r.Target,
			Command = r.Command
		}));

		return grpcTask;
	}

	public static AutomationTask FromGrpc(G.GrpcAutomationTask task)
	{
		// A MaxMailChanges of zero or less reads as 25, so a message that leaves the field at 0
		// decodes with a limit of 25; an unrecognised NotifyOn name decodes as Always instead of
		// failing.
		AutomationTask result = new()
		{
			Id = task.Id,
			OwnerUserId = task.OwnerUserId,
			Name = task.Name,
			Prompt = task.Prompt,
			Enabled = task.Enabled,
			IsDraft = task.IsDraft,
			Frequency = Enum.TryParse(task.Frequency, out ScheduleFrequency frequency)
				? frequency
				: throw new ArgumentException($"Unknown frequency '{task.Frequency}'."),
			DayOfWeek = task.DayOfWeek,
			DayOfMonth = task.DayOfMonth,
			IntervalMinutes = task.IntervalMinutes,
			Time = task.Time,
			CustomCron = task.CustomCron,
			Timezone = task.Timezone,
			Cron = task.Cron,
			NextRunAt = ParseUtc(task.NextRunAt),
			TimelineId = task.TimelineId,
			Tools = [.. task.Tools],
			NodeIds = [.. task.NodeIds],
			AppProxyIds = [.. task.AppProxyIds],
			MailAccounts = [.. task.MailAccounts],
			MaxMailChanges = task.MaxMailChanges > 0 ? task.MaxMailChanges : 25,
			MaxIterations = task.MaxIterations,
			TimeoutMinutes = task.TimeoutMinutes,
			NotifyOn = Enum.TryParse(task.NotifyOn, out NotifyOn notify) ? notify : NotifyOn.Always,
			Rules = [.. task.Rules.Select(r => new AutomationRule
			{
				Tool = r.Tool,
				Target = r.Target,
				Command = r.Command
			})]
		};

		// This reverses the empty-string encoding in ToGrpc: an empty or unknown name fails
		// TryParse and gives null, so a never-run task round-trips as never-run.
		result.LastRunAt = ParseUtc(task.LastRunAt);
		result.LastRunStatus = Enum.TryParse(task.LastRunStatus, out RunStatus status)
			? status
			: null;
		result.LastRunSummary = task.LastRunSummary;
		result.LastRunDeclined = task.LastRunDeclined;
		// A missing creation or update time decodes as default(DateTime), the minimum value.
		result.CreatedAt = ParseUtc(task.CreatedAt) ?? default;
		result.UpdatedAt = ParseUtc(task.UpdatedAt) ?? default;

		return result;
	}

	public static G.GrpcAutomationRun ToGrpc(AutomationRun run) => new()
	{
		Id = run.Id,
		TaskId = run.TaskId,
		StartedAt = Iso(run.StartedAt),
		Status = run.Status.ToString(),
		DurationSeconds = run.DurationSeconds,
		Summary = run.Summary,
		Declined = { run.Declined.Select(d => new G.GrpcDeclinedCall
		{
			Tool = d.Tool,
			Target = d.Target,
			TargetLabel = d.TargetLabel,
			Command = d.Command
		}) },
		IsDryRun = run.IsDryRun,
		TimelineId = run.TimelineId,
		PromptMessageId = run.PromptMessageId
	};

	/// <summary>
	/// A run without a start time is stamped with the current UTC time at decoding, while an
	/// unknown status throws, unlike the lenient task fields.
	/// </summary>
	public static AutomationRun FromGrpc(G.GrpcAutomationRun run) => new()
	{
		Id = run.Id,
		TaskId = run.TaskId,
		StartedAt = ParseUtc(run.StartedAt) ?? DateTime.UtcNow,
		Status = Enum.TryParse(run.Status, out RunStatus status)
			? status
			: throw new ArgumentException($"Unknown run status '{run.Status}'."),
		DurationSeconds = run.DurationSeconds,
		Summary = run.Summary,
		Declined = [.. run.Declined.Select(d => new DeclinedCall
		{
			Tool = d.Tool,
			Target = d.Target,
			TargetLabel = d.TargetLabel,
			Command = d.Command
		})],
		IsDryRun = run.IsDryRun,
		TimelineId = run.TimelineId,
		PromptMessageId = run.PromptMessageId
	};

	/// <summary>
	/// UTC instants travel as ISO-8601 text.
	/// An empty string stands for "not set".
	/// </summary>
	public static string Iso(DateTime? at) =>
		at is null ? string.Empty : DateTime.SpecifyKind(at.Value, DateTimeKind.Utc).ToString("o", System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>
	/// Text without an offset is read as UTC, and text with one is shifted to UTC, so Iso's output
	/// reads back as the same instant; non-empty text that is not a date makes DateTime.Parse throw
	/// FormatException.
	/// </summary>
	public static DateTime? ParseUtc(string text) => string.IsNullOrEmpty(text)
		? null
		: DateTime.Parse(
			text,
			System.Globalization.CultureInfo.InvariantCulture,
			System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
}
