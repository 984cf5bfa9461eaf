using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application;

/// <summary>
///     Reads a Paddle transaction as the host's own notion of one payment: did
///     it go through, did it fail, and for how much.
/// </summary>
/// <remarks>
///     Paid and completed transactions are paid, a canceled one has failed,
///     and every other status stays pending rather than being declared paid.
///     <para>
///         A paid answer is only passed up when it is fit to act on; otherwise
///         the booking is kept pending and asked about again later.
///     </para>
/// </remarks>
internal static class PaddleTransactionStatusMapper
{
    /// <summary>
    ///     Reads one transaction, deciding in the same breath whether the paid
    ///     answer attached to it can be trusted.
    /// </summary>
    /// <remarks>
    ///     Trust means the transaction is the one that was asked about, its
    ///     currency is one the plugin knows, and it carries a positive amount.
    /// </remarks>
    public static PaddleStatusReading Map(PaddleTransaction transaction, string requestedId)
    {
        // Only Paid and Completed can ever yield a paid answer. Canceled is the only failed one.
        switch (transaction.StatusKind)
        {
            case PaddleTransactionStatus.Paid or PaddleTransactionStatus.Completed:
                // A null total sets PaidAnswerUnusable, which the gateway logs before returning
                // pending.
                var total = TrustedTotal(transaction, requestedId);

                // The amount is in minor units, and the currency goes up as its numeric code, the
                // form AcceptsCurrency takes.
                return total is (var amount, var currency)
                    ? new PaddleStatusReading(
                        new GatewayPaymentStatus(
                            GatewayPaymentState.Paid, transaction.Id,
                            transaction.Status, amount, currency.Numeric))
                    : new PaddleStatusReading(Status(GatewayPaymentState.Pending, transaction.Status),
                        PaidAnswerUnusable: true);

            case PaddleTransactionStatus.Canceled:
                return new PaddleStatusReading(
                    Status(GatewayPaymentState.Failed, transaction.Status, FailureReason(transaction)));

            // A failure reason from the latest payment still rides along, so a declined attempt
            // shows while the transaction stays pending.
            default:
                // Every other status is a charge still waiting to settle:
                // until something says otherwise it is pending.
                return new PaddleStatusReading(
                    Status(GatewayPaymentState.Pending, transaction.Status, FailureReason(transaction)));
        }
    }

    /// <summary>
    ///     The answer to be said when Paddle has never heard of the id at all.
    /// </summary>
    public static PaddleStatusReading NotFound(string? errorCode)
        => new(Status(GatewayPaymentState.Failed, errorCode));

    /// <summary>
    ///     Whether the transaction has been paid — both the plain paid answer
    ///     and a completed one.
    /// </summary>
    public static bool IsPaidStatus(PaddleTransaction transaction)
        => transaction.StatusKind is PaddleTransactionStatus.Paid or PaddleTransactionStatus.Completed;

    /// <summary>
    ///     The transaction's own total, but only while this is the transaction
    ///     the caller asked about, its currency is known and the amount positive.
    /// </summary>
    private static (long Amount, PaddleCurrency Currency)? TrustedTotal(
        PaddleTransaction transaction, string requestedId)
    {
        var amount = PaddleAmounts.ToMinor(transaction.Total);
        var currency = PaddleCurrencies.FromAlpha(transaction.CurrencyCode);

        // The id must match exactly, case included. An amount that cannot be read, or one of zero,
        // holds the paid answer back.
        return string.Equals(transaction.Id, requestedId, StringComparison.Ordinal)
               && currency is not null
               && amount is > 0
                   ? (amount.Value, currency)
                   : null;
    }

    /// <summary>
    /// A reason is given only when the latest payment carries an error kind.
    /// </summary>
    private static PaymentFailureReason? FailureReason(PaddleTransaction transaction)
        => transaction.LatestPayment?.ErrorKind is { } error
            ? PaddleFailureReasons.From(error)
            : null;

    /// <summary>
    /// No amount or currency is set here, so only the paid branch reports a total.
    /// </summary>
    private static GatewayPaymentStatus Status(
        GatewayPaymentState state, string? rawStatus, PaymentFailureReason? reason = null)
        => new(state, RawStatus: rawStatus) { FailureReason = reason };
}
