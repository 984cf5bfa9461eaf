using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>Decides whether a Paddle checkout URL is one the panel may show the customer.</summary>
/// <remarks>The URL is not trusted on its own: a customer must never be bounced onto a
/// third-party host. The rule is structural rather than a host allowlist: the scheme is HTTPS,
/// there is no userinfo, and the query carries Paddle's own transaction handle for this
/// transaction.</remarks>
internal static class PaddleCheckoutUrls
{
    /// <summary>The query parameter Paddle uses to identify the transaction a checkout belongs to.</summary>
    public const string TransactionParameter = "_ptxn";

    /// <summary>Whether the URL may be displayed as the checkout for this transaction.</summary>
    /// <param name="url">The URL as supplied.</param>
    /// <param name="transactionId">The Paddle transaction the checkout belongs to.</param>
    /// <returns><see langword="true" /> when the URL is safe to display.</returns>
    public static bool Opens([NotNullWhen(true)] string? url, string transactionId)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps
            || uri.UserInfo.Length > 0)
        {
            return false;
        }

        // Query still carries its leading '?' and its escapes. Empty pairs from "&&" are dropped.
        foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            // The name must match exactly, and separator > 0 skips pairs like "=x" or a bare name.
            // Only the value is unescaped, so _ptxn=txn%5F1 matches txn_1.
            if (separator > 0 && string.Equals(pair[..separator], TransactionParameter, StringComparison.Ordinal)
                && string.Equals(Uri.UnescapeDataString(pair[(separator + 1)..]), transactionId, StringComparison.Ordinal))
            {
                return true;
            }
        }

        // No matching _ptxn, including an empty query, means the URL is not shown.
        return false;
    }
}
