// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Host), which no registry serves:
// the host program that loads this plugin is not rebuilt, only the members that the plugin calls.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>What the host offers a payment plugin.</summary>
public interface IPluginHostPaymentApi
{
    /// <summary>Asks the host to read the order's payment from the gateway again.</summary>
    Task RequestOrderReadAsync(string orderId, CancellationToken ct);
}
