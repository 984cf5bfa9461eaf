namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>A refund, chargeback or correction against a Paddle transaction.</summary>
/// <param name="Id">The Paddle adjustment id.</param>
/// <param name="Status">The adjustment status.</param>
/// <param name="Total">The adjusted amount, in minor units.</param>
/// <param name="Reason">The reason sent with it, which carries the refund id (see PaddleRefundLedger).</param>
internal sealed record PaddleAdjustment(string Id, string Status, string Total, string Reason);
