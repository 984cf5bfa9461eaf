using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Json;

/// <summary>
///     Reads the event type, the Paddle transaction the event concerns and, on a refund's update,
///     its status from a Paddle event body. It never throws.
/// </summary>
internal sealed class PaddleEventReader : IPaddleEventReader
{
    /// <summary>
    ///     Null when the body is not JSON, has no event_type, or names no transaction.
    /// </summary>
    public PaddleWebhookEvent? Read(ReadOnlyMemory<byte> body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || Text(root, "event_type") is not { } name
                || !root.TryGetProperty("data", out var data)
                || data.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            var type = TypeOf(name);
            if (type == PaddleEventType.AdjustmentUpdated)
            {
                // A refund names its transaction; the transaction events are the transaction.
                return Text(data, "transaction_id") is { } transactionId
                    ? new PaddleWebhookEvent(type, transactionId,
                        PaddleWire.Parse(Text(data, "status") ?? string.Empty, PaddleAdjustmentStatus.Unknown))
                    : null;
            }

            return name.StartsWith("transaction.", StringComparison.Ordinal) && Text(data, "id") is { } id
                ? new PaddleWebhookEvent(type, id, null)
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>A name not listed in PaddleEventTypes is Unknown.</summary>
    private static PaddleEventType TypeOf(string name) => name switch
    {
        PaddleEventTypes.TransactionCompleted => PaddleEventType.TransactionCompleted,
        PaddleEventTypes.TransactionPaid => PaddleEventType.TransactionPaid,
        PaddleEventTypes.TransactionPaymentFailed => PaddleEventType.TransactionPaymentFailed,
        PaddleEventTypes.TransactionCanceled => PaddleEventType.TransactionCanceled,
        PaddleEventTypes.AdjustmentUpdated => PaddleEventType.AdjustmentUpdated,
        _ => PaddleEventType.Unknown,
    };

    /// <summary>A non-empty string property, or null.</summary>
    private static string? Text(JsonElement element, string property)
        => element.TryGetProperty(property, out var value)
           && value.ValueKind == JsonValueKind.String
           && value.GetString() is { Length: > 0 } text
            ? text
            : null;
}
