using System.Net.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;

/// <summary>
/// The fixed DigiCert endpoint and the one way the panel signs requests to it.
///
/// One product is one key (put into a panel server's api token), and the key is only ever sent to
/// https://www.digicert.com/services/v2. <see cref="TryCreate"/> refuses to build an endpoint that
/// would deliver that key anywhere else.
/// </summary>
public sealed class DigiCertEndpoint
{
    /// <summary>The single header a signed request carries.</summary>
    public const string KeyHeader = "X-DC-DEVKEY";

    private const string ArgumentSeparator = "&";
    private const string ValueSeparator = "=";

    /// <summary>
    /// The https default port is given explicitly, so the Uri prints no port and stays fixed for
    /// every call.
    /// </summary>
    private static readonly Uri ApiAddress = new UriBuilder(Uri.UriSchemeHttps, DigiCertConnectionDefaults.Host, DigiCertConnectionDefaults.Port).Uri;

    private readonly string _key;

    private DigiCertEndpoint(string key)
    {
        _key = key;
    }

    /// <summary>https://www.digicert.com — the same for every call.</summary>
    public Uri BaseAddress => ApiAddress;

    /// <summary>
    /// The endpoint for a server's connection, or null when the connection is not plain https to
    /// www.digicert.com on port 443 or carries no usable key.
    /// </summary>
    public static DigiCertEndpoint? TryCreate(PanelServerConnection server)
    {
        // Plain http would expose the key in transit, and whitespace or control characters could
        // split or corrupt the header value.
        if (!server.UseSsl
            || string.IsNullOrWhiteSpace(server.ApiToken)
            || server.ApiToken.Any(IsUnsafeInHeader))
        {
            return null;
        }

        // Only the one API host passes, compared case-insensitively, and a missing port counts as
        // 443, so the key never goes to another address.
        var onTheApiHost = string.Equals(server.Hostname, DigiCertConnectionDefaults.Host, StringComparison.OrdinalIgnoreCase);
        var onTheApiPort = server.Port is null or DigiCertConnectionDefaults.Port;
        if (!onTheApiHost || !onTheApiPort)
        {
            return null;
        }

        return new DigiCertEndpoint(server.ApiToken);
    }

    /// <summary>
    /// <paramref name="path"/> is relative to /services/v2/, as built by <see cref="DigiCertPaths"/>.
    /// </summary>
    public Uri Resolve(string path, IEnumerable<KeyValuePair<string, string>> query)
    {
        // Each key and value is escaped separately, so the pair ("a b", "1") becomes a%20b=1.
        var arguments = string.Join(
            ArgumentSeparator,
            query.Select(pair => Uri.EscapeDataString(pair.Key) + ValueSeparator + Uri.EscapeDataString(pair.Value)));

        // The path is appended as given, so callers pass segments already escaped by
        // DigiCertPaths.
        return new UriBuilder(BaseAddress) { Path = "/" + DigiCertConnectionDefaults.BasePath + "/" + path, Query = arguments }.Uri;
    }

    public void Sign(HttpRequestMessage message)
    {
        // Header parsing is skipped, which relies on TryCreate having screened the key for
        // whitespace and control characters.
        message.Headers.TryAddWithoutValidation(KeyHeader, _key);
    }

    /// <remarks>The key is the whole credential of every product, so it never reaches a string.</remarks>
    public override string ToString() => $"DigiCertEndpoint {{ BaseAddress = {BaseAddress}, Key = *** }}";

    // A whitespace or control character has no place in a key sent as a header value.
    private static bool IsUnsafeInHeader(char character) => char.IsWhiteSpace(character) || char.IsControl(character);
}

/// <summary>
/// The numbers every call to DigiCert obeys, kept in one place.
///
/// The body cap covers the whole PEM bundle: certificate and intermediate chain.
/// </summary>
internal sealed record DigiCertLimits(TimeSpan Deadline, int MaxBodyBytes)
{
    private const int DeadlineSeconds = 30;
    /// <summary>
    /// This is 4 * 1024 * 1024 = 4,194,304 bytes.
    /// </summary>
    private const int BodyBytes = 4 * 1024 * 1024;

    public static DigiCertLimits Default { get; } = new(TimeSpan.FromSeconds(DeadlineSeconds), BodyBytes);
}
