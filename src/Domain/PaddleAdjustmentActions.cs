namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
///     The adjustment action this plugin opens, as it is sent to Paddle.
/// </summary>
internal static class PaddleAdjustmentActions
{
    /// <summary>
    /// Sent as is, so the text must stay exactly as written.
    /// </summary>
    public const string Refund = "refund";
}
