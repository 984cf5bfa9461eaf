using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
/// The transaction a stored order resolves to: the state the geteway
/// settled it in and the terms text Paddle rendered for that state.
/// </summary>
/// <remarks>
/// Reading the status here keeps a provisioning decision out of the
/// service.
/// </remarks>
/// <param name="Id">The geteway-side id, <c>txn_</c> followed by twenty-six characters.</param>
/// <param name="Status">
/// The status token off the record; <see cref="StatusKind"/> is where it
/// meets the vocabulary.
/// </param>
/// <param name="CurrencyCode">
/// The ISO 4217 code the amounts are in. The gateway stores and charges
/// cents in the adapter's configured code; what it renders comes off the
/// record, which is what Paddle presents when buyers can choose currencies.
/// </param>
/// <param name="Total">The total, in <paramref name="CurrencyCode"/>'s minor units.</param>
/// <param name="CheckoutUrl">
/// The checkout link Paddle attached to the transaction.
/// </param>
/// <param name="LineItemId">
/// The one line item's id, <c>bli_</c> followed by twenty-six characters.
/// The adjust endpoints require it, and drafts carry no items at all, so
/// the refund path asks for this record rather than guessing the count.
/// </param>
/// <param name="Payments">
/// One record per charge to the buyer's payment method, making Paddle's
/// own retries visible. Absent on a draft, and <see langword="null"/> stays
/// <see langword="null"/> rather than drifting into an empty list.
/// </param>
internal sealed record PaddleTransaction(
    string Id,
    string Status,
    string CurrencyCode,
    string Total,
    string? CheckoutUrl,
    string? LineItemId,
    IReadOnlyList<PaddlePaymentAttempt>? Payments = null)
{
    /// <summary>
    /// The payment that says what is happening to the money, or
    /// <see langword="null"/> when there are no attempts: the most recent
    /// attempt wins over an older failure, and the first one stands when
    /// none carries a time.
    /// </summary>
    public PaddlePaymentAttempt? LatestPayment =>
        Payments is { Count: > 0 } attempts
            ? !attempts.Any(static a => a.CreatedAt is not null)
                ? attempts[0]
                : attempts.MaxBy(static a => a.CreatedAt ?? DateTimeOffset.MinValue)
            : null;

    /// <summary>The status token where it meets the vocabulary.</summary>
    public PaddleTransactionStatus StatusKind => PaddleWire.Parse(Status, PaddleTransactionStatus.Unknown);
}
