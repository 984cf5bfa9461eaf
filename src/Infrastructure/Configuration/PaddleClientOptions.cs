using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Configuration;

/// <summary>Credentials and target for talking to Paddle. Plain data built from the stored
/// configuration.</summary>
internal sealed class PaddleClientOptions
{
    /// <summary>Initialises the options.</summary>
    /// <param name="mode">Which Paddle environment to target.</param>
    /// <param name="apiKey">The secret API key, sent as the bearer token.</param>
    public PaddleClientOptions(PaddleMode mode, string apiKey)
    {
        // A blank key is rejected before any request could send an empty bearer token. Null throws
        // ArgumentNullException; empty or whitespace-only keys throw ArgumentException.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);
        Mode = mode;
        ApiKey = apiKey;
    }

    /// <summary>Which Paddle environment to target.</summary>
    /// <value>Sandbox or live.</value>
    public PaddleMode Mode { get; }

    /// <summary>The secret API key. Never logged.</summary>
    /// <value>The key.</value>
    public string ApiKey { get; }

    /// <inheritdoc />
    /// <remarks>Redacted on purpose: the key never reaches a log.</remarks>
    public override string ToString()
        => $"PaddleClientOptions {{ Mode = {Mode}, ApiKey = *** }}";
}
