/*
 * JSON shape for a details object: the required totals plus a list of line items.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleDetailsWire(
    [property: JsonPropertyName("totals")] PaddleTotalsWire Totals,
    [property: JsonPropertyName("line_items")] IReadOnlyList<PaddleLineItemWire> LineItems);

/// <summary>
/// Each line item keeps only its "id".
/// </summary>
internal sealed record PaddleLineItemWire([property: JsonPropertyName("id")] string Id);
