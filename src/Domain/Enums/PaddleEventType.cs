namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
///     The Paddle event types the plugin tells apart.
/// </summary>
internal enum PaddleEventType
{
    /// <summary>
    /// Starts at 1, so a default zero value is none of the named types.
    /// </summary>
    Unknown = 1,

    TransactionCompleted,

    TransactionPaid,

    TransactionPaymentFailed,

    TransactionCanceled,

    /// <summary>
    ///     A refund changed status, for instance was approved or rejected.
    /// </summary>
    AdjustmentUpdated
}
