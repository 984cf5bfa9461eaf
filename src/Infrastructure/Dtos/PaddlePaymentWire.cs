using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

/// <summary>One payment attempt as Paddle reports it — a field inside a transaction, not an
/// object of its own. Never leaves the plugin: <see cref="ToDomain" /> hands it off.</summary>
internal sealed record PaddlePaymentWire(
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("error_code")] string? ErrorCode = null,
    [property: JsonPropertyName("created_at")] DateTimeOffset? CreatedAt = null)
{
    /// <summary>Maps the wire attempt onto the plugin's own immutable model.</summary>
    /// <returns>The payment attempt.</returns>
    public PaddlePaymentAttempt ToDomain()
        => new(Status, ErrorCode, CreatedAt);
}
