// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base every provisioning provider registers through.</summary>
public abstract class ProvisioningProviderBase(string pluginId, IConfiguration configuration, ILogger logger)
{
    /// <summary>The provider's logger.</summary>
    protected ILogger Logger { get; } = logger;
}
