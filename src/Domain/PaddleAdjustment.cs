namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>A refund, chargeback or correction against a Paddle transaction.</summary>
/// <param name="Id">The Paddle adjustment id.</param>
/// <param name="Status">The adjustment status.</param>
/// <param name="Total">The adjusted amount, in minor units.</param>
/// <param name="Reason">Whether it is a refund, chargeback or credit.</param>
internal sealed record PaddleAdjustment(string Id, string Status, string Total, string Reason);
