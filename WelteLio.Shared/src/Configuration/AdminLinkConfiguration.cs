namespace WelteLio.Shared.Configuration;

/// Where the admin console is reached by users. Absent, no link is given.
public class AdminLinkConfiguration
{
    [ConfigurationValue("admin:url")]
    public string Url { get; set; }

    /// The url as a link may safely carry: absolute, http(s), trimmed of a trailing slash.
    /// Anything else gives null.
    public string Href
    {
        get
        {
            // Leading and trailing spaces are ignored; a relative or non-web url, or a missing
            // one, gives null.
            var valid = Uri.TryCreate(Url?.Trim(), UriKind.Absolute, out var uri)
                && uri.Scheme is "https" or "http";
            return valid ? uri.ToString().TrimEnd('/') : null;
        }
    }
}
