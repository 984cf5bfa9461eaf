// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Http), which no registry serves:
// the host program that loads this plugin is not rebuilt, only the members that the plugin calls.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Sends a plugin's HTTP requests, each with a timeout counted on the given clock.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>Sends the request and reads the answer.</summary>
    /// <exception cref="HttpRequestException">No answer came.</exception>
    /// <exception cref="TimeoutException">No answer came within the timeout.</exception>
    public async Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage request, CancellationToken ct)
    {
        using var timeout = new CancellationTokenSource(Timeout, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);
        try
        {
            return await client.SendAsync(request, linked.Token);
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested && !ct.IsCancellationRequested)
        {
            throw new TimeoutException($"No answer from {request.RequestUri?.Host} within {Timeout}.");
        }
    }
}
