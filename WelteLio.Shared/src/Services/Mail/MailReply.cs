using WelteLio.Shared.Models.Mail;

namespace WelteLio.Shared.Services.Mail;

/// <summary>
/// The outcome of a call to the Mail service: either a value (<see cref="Data"/>) or a failure
/// (<see cref="Error"/>). Exactly one of the two is populated — <see cref="Success"/> tells which.
///
/// Mirrors the DAC and Identity result types rather than throwing, so a failure — a credential the
/// mailbox would not take, a mailbox that would not answer, a folder that does not exist — reaches
/// the model as an answer it can act on. "Looked in the Junk folder: it is empty" is a fact;
/// "mailbox unavailable, try again shortly" is an instruction. Collapsing the two would make the
/// model report an unreachable mailbox as an empty inbox.
/// </summary>
public sealed record MailReply<T>(T? Data, MailError? Error)
{
    /// <summary>True when the call succeeded and <see cref="Data"/> is the result.</summary>
    public bool Success => Error is null;

    /// <summary>
    /// Success depends only on Error, so Ok still counts as success when the value passed in is
    /// null.
    /// </summary>
    public static MailReply<T> Ok(T data) => new(data, null);
    /// <summary>
    /// Data is left at its default, and the non-null Error is what makes Success false.
    /// </summary>
    public static MailReply<T> Fail(MailErrorCode code, string message) => new(default, new MailError { Code = code, Message = message });
}
