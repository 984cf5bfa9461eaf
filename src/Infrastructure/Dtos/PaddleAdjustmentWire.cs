/*
 * Maps an adjustment object from JSON to the domain type. Totals and reason are optional in the
 * payload, so either can be null.
 */
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleAdjustmentWire(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("totals")] PaddleTotalsWire? Totals = null,
    [property: JsonPropertyName("reason")] string? Reason = null)
{
    /// <summary>
    /// Passes only the overall total to the domain object, which gets null when no totals block
    /// came back.
    /// </summary>
    public PaddleAdjustment ToDomain()
        => new(Id, Status, Totals?.Total, Reason);
}
