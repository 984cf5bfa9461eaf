namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Configuration;

/// <summary>
/// The keys the panel keeps this plugin's settings under.
/// </summary>
internal static class PaddleConfigKeys
{
    /// <summary>
    /// Changing a value here looks under a new key, leaving settings already saved under the old
    /// one.
    /// </summary>
    public const string ApiKey = "api_key";
    public const string Mode = "mode";
    public const string Currency = "currency";
    public const string TaxCategory = "tax_category";
    public const string WebhookSecret = "webhook_secret";
}
