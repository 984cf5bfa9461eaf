/*
 * JSON shape for an error body: the error code plus the same meta block that success envelopes
 * use.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleErrorWire(
    [property: JsonPropertyName("error")] PaddleErrorDetailWire Error,
    [property: JsonPropertyName("meta")] PaddleMetaWire Meta);

internal sealed record PaddleErrorDetailWire([property: JsonPropertyName("code")] string Code);
