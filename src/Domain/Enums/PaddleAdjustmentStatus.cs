namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
///     Where a refund stands with Paddle.
/// </summary>
internal enum PaddleAdjustmentStatus
{
    /// <summary>
    /// Starts at 1, so a default zero value is none of the named statuses.
    /// </summary>
    Unknown = 1,

    /// <summary>
    ///     The refund waits on approval, so it can still be refused.
    /// </summary>
    PendingApproval,

    Approved,

    /// <summary>
    ///     Paddle will not pay this refund.
    /// </summary>
    Rejected,

    Reversed
}
