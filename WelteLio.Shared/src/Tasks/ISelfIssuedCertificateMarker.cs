namespace WelteLio.Shared.Tasks;

/// <summary>
/// Marker interface for task options whose certificates are issued by the local
/// instance (mTLS transport, JWT verification) as opposed to being provisioned
/// out-of-band by programmable-ca.
/// </summary>
public interface ISelfIssuedCertificateMarker
{
    /// <summary>
    /// Name of the directory holding the self-issued certificate material
    /// (CA root, server certificates).
    /// </summary>
    string DirectoryName { get; }
}
