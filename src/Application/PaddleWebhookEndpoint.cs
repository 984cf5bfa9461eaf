using Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application;

/// <summary>
///     Turns a signed Paddle event into a "tell the host" request.
/// </summary>
/// <remarks>
///     The event is advice. What the host acts on is its own later read of the
///     merchant account for the transaction id it carries, so a body that names
///     the wrong booking, replays an old event or invents a status changes
///     nothing by itself — the answer is Paddle's.
///     <para>
///         A body whose signature does not verify is answered 400; every
///         verified one is answered 200 with an empty body.
///     </para>
/// </remarks>
internal sealed class PaddleWebhookEndpoint : IPluginEndpoints
{
    private const string TextContentType = "text/plain; charset=utf-8";

    // The statuses the endpoint answers with.
    private const int OkStatus = (int)HttpStatusCode.OK;
    private const int RefusedStatus = (int)HttpStatusCode.BadRequest;

    private readonly string _secret;
    private readonly IPaddleEventReader _reader;
    private readonly TimeProvider _time;
    private readonly ILogger _logger;

    public PaddleWebhookEndpoint(
        string secret, IPaddleEventReader reader, TimeProvider time, ILogger logger)
    {
        _secret = secret;
        _reader = reader;
        _time = time;
        _logger = logger;
    }

    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // The signature is checked against the raw body bytes before anything is parsed, using the
        // time from the injected clock.
        if (!PaddleWebhookSignature.IsValid(
                SignatureOf(call), call.Body.Span, _secret, _time.GetUtcNow()))
        {
            return Reply(RefusedStatus);
        }

        // A body that verifies but cannot be read is still answered 200, and nothing is asked of
        // the host.
        var notification = _reader.Read(call.Body);

        if (notification is not null)
        {
            if (notification.AdjustmentStatus is PaddleAdjustmentStatus.Rejected)
            {
                // A refund Paddle will not pay is the one event the host needs to
                // learn of rather than derive, and nothing derives it: the
                // purchase is already closed, so nothing re-asks it.
                _logger.LogWarning("Paddle rejected a refund of transaction {TransactionId}",
                    notification.OrderId);
            }

            // A host without the payment API gets the event acknowledged, but nothing is read
            // again.
            if (call.Host is IPluginHostPaymentApi payments)
            {
                await payments.RequestOrderReadAsync(notification.OrderId, ct);
            }
        }

        return Reply(OkStatus);
    }

    /// <summary>
    ///     The "Paddle-Signature" header, matched without regard to case.
    /// </summary>
    private static string? SignatureOf(PluginCall call)
    {
        // The first header with the name wins, and only its first value is used.
        foreach (var (name, values) in call.Headers)
        {
            if (string.Equals(name, PaddleWebhookSignature.HeaderName, StringComparison.OrdinalIgnoreCase))
            {
                return values.FirstOrDefault();
            }
        }

        return null;
    }

    private static PluginReply Reply(int status)
        => PluginReply.Raw(status, ReadOnlyMemory<byte>.Empty, TextContentType);
}
