using System.Diagnostics.CodeAnalysis;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
/// One charge attempt on a transaction, read off the geteway's record of
/// it rather than decided here. A retryable decline is <c>Failed</c> on
/// the attempt, so the transaction status above it can stay pending with
/// Paddle re-trying behind the scenes. <see cref="ErrorCode"/> is the wire
/// token off the attempt's error block, kept raw: it is the geteway's
/// vocabulary, and the translation to the host's taxonomy belongs with the
/// error tables.
/// </summary>
/// <param name="Status">The attempt's status token, <c>"succeeded"</c> or <c>"failed"</c>.</param>
/// <param name="ErrorCode">The error token off the attempt's error block.</param>
/// <param name="CreatedAt">The UTC instant Paddle recorded the attempt at.</param>
[SuppressMessage(
    "Design",
    "CA1716:Identifiers should not match keywords",
    Justification = "The domain names its concepts in its own vocabulary; the record.Error binding in the client, where the C# identifier matters.")]
internal sealed record PaddlePaymentAttempt(string Status, string? ErrorCode, DateTimeOffset? CreatedAt)
{
    /// <summary>
    /// Where the error code meets a table: the token the gateway last
    /// failed this attempt with, in the terms the other gateways decline
    /// with. The wire token stays on the record, the same way
    /// <see cref="PaddleTransaction.StatusKind"/> sits over
    /// <see cref="PaddleTransaction.Status"/>, so an attempt that failed
    /// with a token outside the table still shows what it came back as.
    /// </summary>
    public PaddlePaymentErrorCode? ErrorKind =>
        string.IsNullOrEmpty(ErrorCode) ? null : PaddleWire.Parse(ErrorCode, PaddlePaymentErrorCode.Unknown);
}
