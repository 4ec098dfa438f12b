using System;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Where an Auditor is currently reachable, and the credential it is reached
/// with.
/// </summary>
public sealed record AuditorTarget(Uri BaseAddress, string Token);
