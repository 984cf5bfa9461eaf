/*
 * Generic envelope that puts a payload of type T under "data". The optional "meta" block carries a
 * request id and optional pagination.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleEnvelopeWire<T>(
    [property: JsonPropertyName("data")] T Data,
    [property: JsonPropertyName("meta")] PaddleMetaWire? Meta = null);

internal sealed record PaddleMetaWire(
    [property: JsonPropertyName("request_id")] string RequestId,
    [property: JsonPropertyName("pagination")] PaddlePaginationWire? Pagination = null);

/// <summary>
/// Pagination only reports whether more pages follow, through "has_more".
/// </summary>
internal sealed record PaddlePaginationWire([property: JsonPropertyName("has_more")] bool HasMore);
