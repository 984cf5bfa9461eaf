// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Payment), which no registry serves:
// the host program that loads this plugin is not rebuilt, only the members that the plugin calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>What the host asks a payment plugin to charge.</summary>
/// <param name="AmountMinor">The amount, in the currency's minor units.</param>
/// <param name="Currency">The ISO 4217 numeric code, or null for the plugin's configured currency.</param>
/// <param name="Description">What is being paid for.</param>
/// <param name="PayerEmail">The payer's address, when the host knows it.</param>
public sealed record PaymentInstruction(long AmountMinor, string? Currency, string Description, string? PayerEmail);

/// <summary>A payment that was opened: the gateway's id for it and where the payer is sent.</summary>
public sealed record PaymentSession(string GatewayOrderId, string RedirectUrl);

/// <summary>What a gateway says of one payment.</summary>
/// <param name="Currency">The ISO 4217 numeric code of the amount.</param>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? GatewayOrderId = null,
    string? RawStatus = null,
    long? AmountMinor = null,
    string? Currency = null)
{
    /// <summary>Why the latest attempt failed, when one did.</summary>
    public PaymentFailureReason? FailureReason { get; init; }
}

/// <summary>What the host asks a payment plugin to refund; RefundId is the host's own id for it.</summary>
public sealed record RefundInstruction(string GatewayOrderId, string RefundId, long AmountMinor);

/// <summary>A payment plugin that can cancel a payment that was not paid.</summary>
public interface IPaymentCancelPlugin
{
    Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct);
}

/// <summary>How a cancel ended.</summary>
public sealed record PaymentCancelResult(PaymentCancelOutcome Outcome, string GatewayOrderId);
