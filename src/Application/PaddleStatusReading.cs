using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application;

/// <summary>
///     One read of a transaction's status, and whether a paid answer in it had
///     to be held back as unusable.
/// </summary>
internal sealed record PaddleStatusReading(GatewayPaymentStatus Status, bool PaidAnswerUnusable = false);
