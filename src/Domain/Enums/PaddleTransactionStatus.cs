namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
/// Paddle's states for a transaction.
/// </summary>
internal enum PaddleTransactionStatus
{
    /// <summary>
    /// Starts at 1, so default zero matches no status, not even Unknown.
    /// </summary>
    Unknown = 1,
    Draft = 2,
    Ready = 3,
    Paid = 4,
    Completed = 5,
    Canceled = 6,
}
