/*
 * JSON shape for a customer object, reading only its "id" field.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;

internal sealed record PaddleCustomerWire([property: JsonPropertyName("id")] string Id);
