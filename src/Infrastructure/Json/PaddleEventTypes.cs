namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Json;

/// <summary>
/// The names Paddle gives the events this plugin reads.
/// </summary>
internal static class PaddleEventTypes
{
    /// <summary>
    /// Each value must match, character for character, the event name Paddle sends in its webhooks.
    /// </summary>
    public const string TransactionCompleted = "transaction.completed";
    public const string TransactionPaid = "transaction.paid";
    public const string TransactionPaymentFailed = "transaction.payment_failed";
    public const string TransactionCanceled = "transaction.canceled";
    public const string AdjustmentUpdated = "adjustment.updated";
}
