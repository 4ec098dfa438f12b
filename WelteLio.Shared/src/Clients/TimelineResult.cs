/*
 * Result shapes pairing a Success flag with either a payload (a Timeline or a timeline id) or an
 * Error message.
 */
using WelteLio.Shared.Models.Memory;

namespace WelteLio.Shared.Clients;

public class TimelineResult
{
    public bool Success { get; set; }
    public Timeline? Timeline { get; set; }
    public string? Error { get; set; }
}

public class DestroyTimelineResult
{
    public bool Success { get; set; }
    public string? TimelineId { get; set; }
    public string? Error { get; set; }
}
