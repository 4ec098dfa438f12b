namespace WelteLio.Shared.Models.Identity;

/// <summary>
/// The query and ids a navigator client puts on the link it hands a workflow
/// to run against a host it signs in to: every authored step on that link is
/// addressed to the person's host rather than to whichever host the node
/// service happens to be running on, and carries that person's identity rather
/// than a service account's (<see cref="AutomationToken"/>).
/// </summary>
///
/// <remarks>
/// The workflow a link carries is copied onto every child spawned along the
/// way, for the same reason <c>via</c> already is: a
/// step three levels deep still reaches the host that was bound when the
/// person pressed run, and still carries that person's identity. The host is
/// authorized for a patched run only if it verifies the token as that
/// person's, and that column's owner is the person's host rather than the
/// service account, so a host that does not share the node's own identity
/// provider refuses such a step at its front door instead of queueing it.
///
/// Only the person's token may ever ride one of these links (see
/// <see cref="AutomationToken"/>): its subject row is the person's own, so
/// every host half of a forwarded step both serves its Automations page and
/// authorizes the patch as that person. The alternative a host once allowed
/// relied on the <i>node</i> service account's row having access on every node
/// link too, which the post-cutover rule withdrew.
///
/// Declared beside <c>MonitoringLinkConstants</c> rather than next to
/// whatever reads it first: every client that highlights such a link's rows
/// or acts on them message by message would otherwise have to depend on the
/// client that builds one.
/// </remarks>
public static class AutomationToken
{
    /// <summary>
    /// The query key the host reads its person from: the <c>sub</c> the token's
    /// header claims name. Query rather than header so the SSE flow, which
    /// carries no headers, reaches it unchanged.
    /// </summary>
    public const string OnBehalfOfParameter = "on_behalf_of";

    /// <summary>
    /// The automation a spawned workflow belongs to. Attributable only because
    /// a step id never repeats across rules.
    /// </summary>
    public const string AutomationId = "automation_id";

    /// <summary>
    /// How long the automation's host may keep the person's token, in whole
    /// seconds, read when the exchange is redeemed. Absent, the host falls back
    /// to the cap alone: a redeemed token never outlives <see cref="MaxLifetime"/>.
    /// </summary>
    public const string LifetimeSecondsParameter = "lifetime_seconds";

    /// <summary>
    /// The token's floor. Below this a host could not validate a full clock
    /// skew after it left the node (<see cref="MaxPastSkew"/> and
    /// <c>ClockSkew</c> the host ignores) and still read its own gate.
    /// </summary>
    public static readonly TimeSpan MinLifetime = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The token's cap: under the identity provider's own maximum refresh-token
    /// lifetime (two hours, <c>Maximum refresh token lifetime</c>), so no exchange
    /// can mint one that outlives its refresh token. WelteLio.Identity starts
    /// from the client's refresh lifetime, which arrives capped.
    /// </summary>
    public static readonly TimeSpan MaxLifetime = TimeSpan.FromMinutes(125);

    /// <summary>
    /// What the token outlives the run's polling by, covering the minute the
    /// background lifecycle poll takes to notice a finished run, whole-second
    /// truncation in transit, and the host's pre-run hold.
    /// </summary>
    public static readonly TimeSpan Margin = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The token lifetime that keeps a blocking run authorized start to finish:
    /// <paramref name="timeoutMinutes"/> (floored at a minute, mirroring the
    /// node's effective floor) plus <see cref="Margin"/>. It must outlive the
    /// <i>run</i>, not just the hold the host polls through: a request-authorized
    /// run's execution belongs to the requesting identity, and the host re-checks
    /// that execution at every retry sleep. A token sized to the hold's few
    /// seconds was therefore long expired by the time any decode-429 run ran out
    /// its own backoff (bug 1782).
    /// </summary>
    public static TimeSpan LifetimeFor(int timeoutMinutes)
    {
        // For example, 30 gives 30 + 5 = 35 minutes. Zero or a negative value is floored to 1,
        // giving 6. A value of 200 gives 205, which is clamped to 125. Since the floor plus Margin
        // is already 6 minutes, MinLifetime never binds here; only MaxLifetime does, for any
        // timeout above 120. Even int.MaxValue minutes stays within TimeSpan's range, so the sum
        // cannot overflow.
        return Clamp(TimeSpan.FromMinutes(Math.Max(1, timeoutMinutes)) + Margin);
    }

    /// <summary>
    /// <paramref name="asked"/> held inside [<see cref="MinLifetime"/>, <see cref="MaxLifetime"/>].
    /// The host reads the same bounds to decide how long a redeemed token is
    /// held.
    /// </summary>
    public static TimeSpan Clamp(TimeSpan asked)
    {
        // Both bounds are inclusive: exactly one minute or exactly 125 minutes comes back
        // unchanged. Zero, negative and short spans, e.g. 30 seconds, rise to one minute.
        if (asked < MinLifetime) return MinLifetime;
        // The two checks are independent only because MinLifetime is below MaxLifetime. If those
        // constants crossed, the first check would win and return a value above the cap. For
        // example, three hours comes back as 125 minutes.
        if (asked > MaxLifetime) return MaxLifetime;
        // In-range spans pass through untouched, e.g. 35 minutes stays 35.
        return asked;
    }
}
