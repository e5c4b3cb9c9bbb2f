// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>The panel's key-value store, kept for the plug-in across requests.</summary>
public interface IPluginStore
{
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string value, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}
