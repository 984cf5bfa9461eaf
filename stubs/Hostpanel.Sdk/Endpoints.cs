// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Endpoints), which no registry
// serves: the host program that loads this plugin is not rebuilt, only the members that it calls.
namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plugin that answers HTTP calls the host passes on to it, such as webhooks.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>One HTTP call passed on by the host.</summary>
/// <param name="Body">The request body, as received.</param>
/// <param name="Headers">The request headers, by name.</param>
/// <param name="Host">The host that passes the call on, with the host APIs it offers.</param>
public sealed record PluginCall(
    ReadOnlyMemory<byte> Body,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Headers,
    object? Host);

/// <summary>The HTTP answer a plugin gives.</summary>
public sealed record PluginReply(int Status, ReadOnlyMemory<byte> Body, string ContentType)
{
    public static PluginReply Raw(int status, ReadOnlyMemory<byte> body, string contentType)
        => new(status, body, contentType);
}
