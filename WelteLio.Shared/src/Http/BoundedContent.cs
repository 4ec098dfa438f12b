using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.Shared.Http;

/// <summary>
/// Reads <see cref="HttpContent"/> without ever buffering more than a caller-chosen limit, and reports
/// — rather than throwing on, or silently truncating — a body that is over it.
/// </summary>
/// <remarks>
/// <para>
/// Every external response this service consumes crosses a trust boundary: Bellemex does not author the provider's reply,
/// and an unbounded <c>ReadAsStringAsync</c> lets the remote party choose how much of this process's memory the read commits.
/// One huge or endless response is enough to exhaust the process.
/// </para>
/// <para>
/// <b>Check the declared length first</b> — for a response whose <c>Content-Length</c> identifies it as over the limit this
/// returns without reading a byte of the body, which is what makes the bound real rather than a copy of the full content —
/// and <b>enforce it again while reading</b>, because a chunked response declares no length and would otherwise
/// slip past. The seam returns a <see cref="BoundedRead"/> rather than throwing, so each caller decides what an oversized body
/// <i>means</i> and a single malformed response never faults the request it arrived on.
/// </para>
/// </remarks>
public static class BoundedContent
{
    /// <remarks>
    /// The declared length is checked <b>before</b> reading, so a genuinely oversized response is refused without a byte of it
    /// buffered. The loop still counts as it goes because the declaration is the provider's own claim and the only way to know
    /// the body obeys it is to watch it.
    /// </remarks>
    public static async Task<BoundedRead> ReadStringAsync(
        HttpContent content, long maxBytes, CancellationToken cancellationToken = default)
    {
        // A declared length equal to maxBytes is allowed. With maxBytes 1,000,000, a
        // Content-Length of 1,000,001 is refused unread and reported as 1,000,001 bytes. A chunked
        // body has no ContentLength and falls through to the counting loop.
        if (content.Headers.ContentLength is { } declared && declared > maxBytes)
            return new BoundedRead(null, declared, TooLarge: true);

        Stream stream = await content.ReadAsStreamAsync(cancellationToken);

        await using (stream)
        using (MemoryStream buffer = new())
        {
            // Each read returns at most 16384 bytes, so on refusal Bytes is the count seen so far,
            // not the full body size, and exceeds the limit by at most one chunk.
            byte[] chunk = new byte[16384];

            while (true)
            {
                int read = await stream.ReadAsync(chunk, cancellationToken);
                // Zero bytes read means the end of the stream; only then is the body complete and
                // decoded.
                if (read is 0)
                    break;

                // The boundary: refuse the moment the running total would pass the limit, before the chunk is buffered,
                // so an unbounded body can never commit unbounded memory.
                if (buffer.Length + read > maxBytes)
                    return new(Text: null, buffer.Length + read, TooLarge: true);

                buffer.Write(chunk, 0, read);
            }

            // Decode with the declared charset, because misreading a UTF-16 body as UTF-8 does not fail — it yields a string
            // that is not the response — and nothing downstream could tell.
            return new(EncodingOf(content).GetString(buffer.GetBuffer(), 0, (int)buffer.Length), buffer.Length, TooLarge: false);
        }
    }

    /// <summary>
    /// A quoted charset such as "utf-8" has its quotes trimmed, and a charset that is empty after
    /// trimming falls back to UTF-8, as does one that cannot be resolved.
    /// </summary>
    private static System.Text.Encoding EncodingOf(HttpContent content) =>
        content.Headers.ContentType?.CharSet?.Trim('"') is { Length: > 0 } name
            && TryParse(name, out System.Text.Encoding encoding)
                ? encoding
                : System.Text.Encoding.UTF8; // JSON's default, and the overwhelmingly common case — which is why a missing
                                             // charset must not be an error here, and why a charset we do not recognise
                                             // degrades to it rather than faulting the read.

    private static bool TryParse(string name, out System.Text.Encoding encoding)
    {
        // Encoding.GetEncoding throws ArgumentException for a name it cannot resolve in this
        // process, including code pages that need a provider nobody registered.
        try
        {
            encoding = System.Text.Encoding.GetEncoding(name);
            return true;
        }
        catch (ArgumentException)
        {
            // The out value is never read when false is returned.
            encoding = null!;
            return false;
        }
    }
}

/// <summary>
/// The outcome of a <see cref="BoundedContent.ReadStringAsync"/>. Either the whole body, within the limit — <see cref="Text"/> — or
/// a refusal, with the size observed. The caller is expected to check <see cref="TooLarge"/>; reading <see cref="Text"/> regardless
/// is simply <c>null</c>.
/// </summary>
public readonly record struct BoundedRead(string? Text, long Bytes, bool TooLarge);
