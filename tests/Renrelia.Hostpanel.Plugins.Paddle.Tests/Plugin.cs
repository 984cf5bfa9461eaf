/*
 * Builds PaddlePaymentGateway the way the panel does. Settings come from memory under the paddle:
 * prefix, requests go to the Paddle sandbox address with a bearer key, and the clock is frozen at
 * Now. By default the handler is a PaddleApiStandIn built with the same key. The Http client
 * shares that handler, so a test can read back what PaddleApiStandIn holds. Sign produces webhook
 * signatures that the gateway will accept.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Host;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using PaddleApi;
using Renrelia.Hostpanel.Plugins.Paddle.Application;

namespace Renrelia.Hostpanel.Plugins.Paddle.Tests;

/// <summary>The gateway as the panel joins it, over the Paddle stand-in, with a fixed clock.</summary>
internal sealed class Plugin
{
    public const string Key = "pdl_sdbx_apikey_01";
    public const string Secret = "pdl_ntfset_secret";
    public static readonly DateTimeOffset Now = new(2026, 12, 1, 12, 0, 0, TimeSpan.Zero);

    public Plugin(HttpMessageHandler? handler = null, params (string Key, string? Value)[] settings)
    {
        // Built even when another handler is passed, so Paddle always exists, but it then receives
        // no requests.
        Paddle = new PaddleApiStandIn(Key);
        // The gateway and the test's Http share this handler, so both see the same state.
        Http = new HttpClient(handler ?? Paddle) { BaseAddress = new Uri("https://sandbox-api.paddle.com/") };
        Http.DefaultRequestHeaders.Authorization = new("Bearer", Key);
        var values = new Dictionary<string, string?>
        {
            ["paddle:api_key"] = Key, ["paddle:currency"] = "EUR", ["paddle:webhook_secret"] = Secret,
        };
        // Test settings override the defaults key by key. A null value is stored as null rather
        // than removed.
        foreach (var (key, value) in settings)
        {
            values["paddle:" + key] = value;
        }

        Gateway = new PaddlePaymentGateway(new ConfigurationBuilder().AddInMemoryCollection(values).Build(),
            NullLogger<PaddlePaymentGateway>.Instance, Http, new FixedClock(Now));
    }

    public PaddleApiStandIn Paddle { get; }

    /// <summary>A client of the test's own over the same handler, to see what Paddle holds.</summary>
    public HttpClient Http { get; }

    public PaddlePaymentGateway Gateway { get; }

    /// <summary>
    /// Reads the data array of a list answer. The cast throws if data is not an array.
    /// </summary>
    public async Task<JsonArray> ListAsync(string path)
        => (JsonArray)(await Http.GetFromJsonAsync<JsonObject>(path))!["data"]!;

    /// <summary>
    /// Lowercase hex HMAC-SHA256, keyed by the UTF-8 secret, over the UTF-8 text "timestamp:"
    /// followed by the raw body bytes.
    /// </summary>
    public static string Sign(string timestamp, byte[] body, string secret)
        => Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret),
            (byte[])[.. Encoding.UTF8.GetBytes(timestamp + ":"), .. body]));
}

internal sealed class FixedClock(DateTimeOffset now) : TimeProvider
{
    public override DateTimeOffset GetUtcNow() => now;
}

/// <summary>Answers every request with one reply, for a case the stand-in has no way to give.</summary>
internal sealed class CannedHandler(HttpStatusCode status, string json) : HttpMessageHandler
{
    /// <summary>
    /// The request is ignored, so every method and path gets the same status and body.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        => Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(json) });
}

/// <summary>
/// Keeps each order id the code asks the host to read, in call order, without performing any read.
/// </summary>
internal sealed class RecordingHost : IPluginHostPaymentApi
{
    public List<string> Reads { get; } = [];

    public Task RequestOrderReadAsync(string orderId, CancellationToken ct)
    {
        Reads.Add(orderId);
        return Task.CompletedTask;
    }
}
