using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
/// The stamp on an adjustment record, which is what lets a page reload
/// work out whether a second click would refund the same transaction
/// twice.
/// </summary>
/// <remarks>
/// Adjustment status and reason are the only handles on a record, and a
/// reload does not know the adjustment's id. Every record therefore
/// carries its reference in its reason, and sits wherever a reload looks.
/// </remarks>
internal static class PaddleRefundLedger
{
    /// <summary>The fixed lead of the stamped reason, before the reference.</summary>
    private const string Reason = "Refund issued by the merchant";

    /// <summary>The separator between the stamped reason and the reference.</summary>
    private const string ReferenceLead = ", reference ";

    /// <summary>
    /// Stamps a refund reference into the record's reason, on every
    /// refund-shaped request alike, so a record is findable whatever type
    /// the geteway stores it under.
    /// </summary>
    public static string ReasonFor(string refundId)
    {
        // A blank reference would give every refund the same stamped reason, so FindEarlier could
        // match an unrelated earlier refund.
        ArgumentException.ThrowIfNullOrWhiteSpace(refundId);

        // For "rf_1" this gives "Refund issued by the merchant, reference rf_1". FindEarlier
        // compares the whole string ordinally, so changing either constant stops existing records
        // from matching.
        return Reason + ReferenceLead + refundId;
    }

    /// <summary>
    /// True when the record moved money, including one already through
    /// approval. A declined refund refused no money in either direction
    /// and does not count.
    /// </summary>
    public static bool Counts(PaddleAdjustment adjustment)
    {
        var status = PaddleWire.Parse(adjustment.Status, PaddleAdjustmentStatus.Unknown);

        return status is PaddleAdjustmentStatus.PendingApproval or PaddleAdjustmentStatus.Approved;
    }

    /// <summary>The most recent counted adjustment that carries the reference, or null.</summary>
    /// <param name="adjustments">The complete adjustment history, not a filtered view of it.</param>
    /// <param name="refundId">The reference whose stamp is looked for.</param>
    public static PaddleAdjustment? FindEarlier(IReadOnlyList<PaddleAdjustment> adjustments, string refundId)
    {
        var reason = ReasonFor(refundId);

        // LastOrDefault takes the last match in list order, which is the most recent only while
        // the history is passed oldest first.
        return adjustments.LastOrDefault(a =>
            Counts(a) &&
            string.Equals(a.Reason, reason, StringComparison.Ordinal));
    }
}
