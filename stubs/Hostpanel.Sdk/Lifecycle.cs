// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Lifecycle), which no registry
// serves: the host program that loads this plugin is not rebuilt, only the members that it calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Lifecycle;

/// <summary>A plugin that reports whether it can do its work.</summary>
public interface IPluginStatus
{
    Task<PluginStatusReport> GetStatusAsync(CancellationToken ct);
}

/// <summary>A plugin's status, with a message for the panel's operator.</summary>
public sealed record PluginStatusReport(PluginHealth Health, string Message);
