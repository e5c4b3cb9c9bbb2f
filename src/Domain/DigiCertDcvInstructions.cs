namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>What DigiCert verifies for each DCV method — the source the panel's saved instructions are built from.</summary>
public static class DigiCertDcvInstructions
{
    /// <summary>
    /// The path DigiCert fetches for an HTTP token, relative to the validated NAME (a wildcard already unwrapped
    /// to its base domain): the file at this path must hold the token and nothing else.
    /// </summary>
    public const string HttpPath = "/.well-known/pki-validation/fileauth.txt";

    /// <summary>The left-most label of the CNAME record DigiCert publishes for a CNAME-token DCV.</summary>
    public const string CnameLabel = "_dnsauth";

    /// <summary>The zone whose apex serves the challenge DNS the CNAME record points at.</summary>
    public const string CnameZone = "dcv.digicert.com";

    /// <summary>The URL DigiCert fetches the token file from — over PLAIN http.</summary>
    public static string HttpUrl(string name) => $"http://{name}{HttpPath}";

    /// <summary>
    /// The name of the CNAME record: <c>_dnsauth</c> joined onto the validated name, wildcard excluded
    /// (<c>shop.example.com</c> → <c>_dnsauth.shop.example.com</c>).
    /// </summary>
    public static string CnameHost(string domain) => $"{CnameLabel}.{Bare(domain)}";

    /// <summary>
    /// The name of the TXT record — the same name as the CNAME form, <c>_dnsauth.example.com</c>, wildcard excluded.
    /// </summary>
    public static string TxtRecordName(string domain) => $"{CnameLabel}.{Bare(domain)}";

    /// <summary>The CNAME target a DNS-CNAME validation resolves to: the random value under the challenge zone.</summary>
    public static string CnameTarget(string randomValue) => $"{randomValue}.{CnameZone}";

    /// <summary>
    /// The validated zone in SAN form: DigiCert validated the WILDCARD name, and `*.example.com` is not a name any
    /// DCV record lives under — the record lives under `example.com` itself.
    /// </summary>
    private static string Bare(string domain) => domain.StartsWith("*.", StringComparison.Ordinal) ? domain[2..] : domain;
}
