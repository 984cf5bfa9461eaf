/*
 * JSON shape for a checkout response, holding only its "url" field.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleCheckoutWire([property: JsonPropertyName("url")] string Url);
