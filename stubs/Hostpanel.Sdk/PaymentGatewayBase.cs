// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Base), which no registry serves: the host
// program that loads this plugin is not rebuilt, only the members that the plugin calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>
///     The base of a payment plugin: it knows the plugin's id and reads the plugin's settings.
/// </summary>
public abstract class PaymentGatewayBase
{
    private readonly string _pluginId;
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pluginId);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(logger);
        _pluginId = pluginId;
        _configuration = configuration;
    }

    /// <summary>
    ///     The plugin's own setting, from the configuration section named by the plugin id
    ///     (<c>paddle:api_key</c>), or null when it is not set.
    /// </summary>
    protected string? GetConfig(string key) => _configuration[_pluginId + ":" + key];
}
