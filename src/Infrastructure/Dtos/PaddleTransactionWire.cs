using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

/// <summary>One transaction as Paddle reports it. Never leaves the plugin — callers get the
/// domain value from <see cref="ToDomain" />.</summary>
internal sealed record PaddleTransactionWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("currency_code")] string? CurrencyCode = null,
    [property: JsonPropertyName("details")] PaddleDetailsWire? Details = null,
    [property: JsonPropertyName("checkout")] PaddleCheckoutWire? Checkout = null,
    [property: JsonPropertyName("payments")] IReadOnlyList<PaddlePaymentWire>? Payments = null)
{
    /// <summary>Maps the wire transaction onto the plugin's own immutable model.</summary>
    /// <returns>The transaction, carrying the id of its first line item.</returns>
    public PaddleTransaction ToDomain()
        => new(
            Id,
            Status,
            Details?.Totals?.CurrencyCode ?? CurrencyCode,
            Details?.Totals?.Total,
            Checkout?.Url,
            Details?.LineItems?.FirstOrDefault()?.Id,
            Payments?.Select(p => p.ToDomain()).ToList());
}
