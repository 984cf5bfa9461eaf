/*
 * Translates a Paddle payment error code into the host's coarser failure reason with one switch
 * expression, folding several gateway codes into each reason. The input is the parsed code that
 * PaddlePaymentAttempt.ErrorKind produces, which is null when an attempt carries no error token,
 * so callers must handle that null before calling. Any code not listed here, including Unknown,
 * becomes PaymentFailureReason.Unknown.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application;

/// <summary>
/// Paddle's far richer error taxonomy compressed into the host's ten
/// failure reasons.
/// </summary>
internal static class PaddleFailureReasons
{
    /// <summary>
    /// Grouping drops gateway detail: BlockedCard and DeclinedNotRetryable both come out as
    /// Declined, so retryability cannot be recovered from the result. AuthenticationFailed lands on
    /// Expired rather than Declined, and a newly added enum member falls to the discard arm without
    /// any error.
    /// </summary>
    public static PaymentFailureReason From(PaddlePaymentErrorCode code) => code switch
    {
        PaddlePaymentErrorCode.AuthenticationFailed or
        PaddlePaymentErrorCode.PaymentAttemptExpired => PaymentFailureReason.Expired,
        PaddlePaymentErrorCode.BlockedByPolicy or
        PaddlePaymentErrorCode.Fraud => PaymentFailureReason.Suspicious,
        PaddlePaymentErrorCode.BlockedCard or
        PaddlePaymentErrorCode.Declined or
        PaddlePaymentErrorCode.DeclinedNotRetryable => PaymentFailureReason.Declined,
        PaddlePaymentErrorCode.ExpiredCard => PaymentFailureReason.ExpiredInstrument,
        PaddlePaymentErrorCode.InvalidPaymentDetails or
        PaddlePaymentErrorCode.RedactedPaymentMethod => PaymentFailureReason.InvalidDetails,
        PaddlePaymentErrorCode.NotEnoughBalance => PaymentFailureReason.InsufficientFunds,
        PaddlePaymentErrorCode.InvalidAmount or
        PaddlePaymentErrorCode.TransactionNotPermitted => PaymentFailureReason.NotPermitted,
        PaddlePaymentErrorCode.PreferredNetworkNotSupported or
        PaddlePaymentErrorCode.PrepaidCardNotSupported => PaymentFailureReason.Unsupported,
        PaddlePaymentErrorCode.IssuerUnavailable or
        PaddlePaymentErrorCode.PspError or
        PaddlePaymentErrorCode.SystemError => PaymentFailureReason.Unavailable,
        _ => PaymentFailureReason.Unknown,
    };
}
