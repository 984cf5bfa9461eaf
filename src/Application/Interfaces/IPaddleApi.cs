using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;

/// <summary>
///     The calls this plugin makes to the merchant account's server API.
/// </summary>
internal interface IPaddleApi
{
    Task<PaddleTransaction> CreateTransactionAsync(
        PaymentInstruction instruction, PaddleCurrency currency,
        PaddleTaxCategory taxCategory, string? customerId, CancellationToken ct);

    /// <summary>
    /// Null when no customer has the address. The gateway then creates one.
    /// </summary>
    Task<string?> FindCustomerIdAsync(string email, CancellationToken ct);

    Task<string> CreateCustomerAsync(string email, CancellationToken ct);

    /// <summary>
    /// The gateway only calls this for Draft or Ready transactions.
    /// </summary>
    Task CancelTransactionAsync(string transactionId, CancellationToken ct);

    /// <summary>
    /// The status report reads a Refused failure with status 401 or 403 as a refusal of the key.
    /// </summary>
    Task CheckConnectionAsync(CancellationToken ct);

    /// <summary>
    /// GetStatusAsync expects an unknown id to fail with the NotFound kind.
    /// </summary>
    Task<PaddleTransaction> GetTransactionAsync(string transactionId, CancellationToken ct);

    /// <summary>
    ///     Every refund Paddle holds on the transaction, so a refund that
    ///     already landed is found again rather than opened twice.
    /// </summary>
    Task<IReadOnlyList<PaddleAdjustment>> ListRefundsAsync(string transactionId, CancellationToken ct);

    /// <summary>
    ///     Opens a refund of one sold line. Success here means it was opened,
    ///     not that the money moved.
    /// </summary>
    Task<PaddleAdjustment> CreateRefundAsync(
        string transactionId, string lineItemId, long amountMinor, string reason, CancellationToken ct);
}
