using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>Vendor JSON rules. Wire names are vendor-owned and contain underscores, so they stay explicit on every record.</summary>
internal static class DigiCertJson
{
    /// <summary>
    /// Default options apply no naming policy, so every record must name its wire fields itself.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new();
}
