// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
namespace Hostpanel.Sdk.Plugins.Provisioning;

/// <summary>The server record a plug-in reaches its provider through.</summary>
public sealed record PanelServerConnection(string Hostname, int? Port, bool UseSsl, string ApiToken);

/// <summary>The panel's service; its provisioning reference is what the provider gave it.</summary>
public sealed record PanelService(string? ProvisioningRef);

/// <summary>A request about one service on one server.</summary>
public sealed record PanelAccountContext(PanelServerConnection Server, PanelService Service);

/// <summary>A connection test against one server.</summary>
public sealed record PanelTestConnectionContext(PanelServerConnection Server);

/// <summary>The panel's outbound HTTP, handed to each plug-in.</summary>
public interface IPanelTransport
{
    HttpClient CreateClient();
}
