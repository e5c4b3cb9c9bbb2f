namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The host the plugin talks to when the server does not say otherwise. It is not configured
/// anywhere a partner is configured — a certificate server carries one account's settings, so the
/// host is a plugin constant rather than a second way to reach the same account.</summary>
public static class DigiCertConnectionDefaults
{
    /// <summary>The DigiCert partner REST host.</summary>
    public const string Host = "www.digicert.com";

    /// <summary>The port the partner API listens on.</summary>
    public const int Port = 443;

    /// <summary>The path the REST surface is rooted at.</summary>
    public const string BasePath = "services/v2";
}
