namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
/// Paddle's reasons for a payment to fail or a refund to not go ahead.
/// </summary>
internal enum PaddlePaymentErrorCode
{
    /// <summary>
    /// Numbering starts at 1, so a zero value, the default for this enum, is none of these codes
    /// and not Unknown.
    /// </summary>
    Unknown = 1,
    AlreadyCanceled = 2,
    AlreadyRefunded = 3,
    AuthenticationFailed = 4,
    BlockedByPolicy = 5,
    BlockedCard = 6,
    Canceled = 7,
    Declined = 8,
    DeclinedNotRetryable = 9,
    ExpiredCard = 10,
    Fraud = 11,
    InvalidAmount = 12,
    InvalidPaymentDetails = 13,
    IssuerUnavailable = 14,
    NotEnoughBalance = 15,
    PaymentAttemptExpired = 16,
    PreferredNetworkNotSupported = 17,
    PrepaidCardNotSupported = 18,
    PspError = 19,
    RedactedPaymentMethod = 20,
    SystemError = 21,
    TransactionNotPermitted = 22,
}
