using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>Which environment a Paddle API key is for.</summary>
/// <remarks>Paddle puts the environment into the key itself — <c>pdl_sdbx_</c> for sandbox,
/// <c>pdl_live_</c> for live. This only catches a mismatched key early.</remarks>
internal static class PaddleApiKeys
{
    /// <summary>The prefix every sandbox key carries.</summary>
    public const string SandboxPrefix = "pdl_sdbx_";

    /// <summary>The prefix every live key carries.</summary>
    public const string LivePrefix = "pdl_live_";

    /// <summary>Whether a key is for the given environment. Case-sensitive: Paddle's prefixes are
    /// lowercase.</summary>
    /// <param name="mode">The environment.</param>
    /// <param name="apiKey">The key as stored.</param>
    /// <returns>True when the key matches the environment's prefix.</returns>
    public static bool Suits(PaddleMode mode, string apiKey)
        => mode switch
        {
            PaddleMode.Sandbox => apiKey.StartsWith(SandboxPrefix, StringComparison.Ordinal),
            PaddleMode.Live => apiKey.StartsWith(LivePrefix, StringComparison.Ordinal),
            _ => false,
        };
}
