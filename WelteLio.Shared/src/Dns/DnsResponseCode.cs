namespace WelteLio.Shared.Dns;

/// <summary>The four-bit DNS response code.</summary>
public enum DnsResponseCode
{
    NoError = 0,
    FormatError = 1,
    ServerFailure = 2,
    NameError = 3,
    NotImplemented = 4,
    Refused = 5,
    /// <summary>
    /// Sixteen exceeds four bits; this code rides in the extended RCODE of an EDNS OPT record.
    /// </summary>
    BadVersion = 16
}
