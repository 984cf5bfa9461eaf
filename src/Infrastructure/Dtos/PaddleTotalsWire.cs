using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

/// <summary>The one total Paddle quotes for a transaction, already in its currency and its minor
/// unit. Never leaves the plugin.</summary>
internal sealed record PaddleTotalsWire(
    [property: JsonPropertyName("total")] string Total,
    [property: JsonPropertyName("currency_code")] string CurrencyCode);
