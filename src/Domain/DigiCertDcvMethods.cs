using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// The validation methods on DigiCert's wire.
/// </summary>
public static class DigiCertDcvMethods
{
    /// <summary>A validation email; the approvers come from <c>/domain/{domain}/email-approvers?product_id=…</c>.</summary>
    public const string Email = "email";

    /// <summary>`/.well-known/pki-validation/fileauth.txt` over plain http.</summary>
    public const string HttpToken = "http-token";

    /// <summary>`_dnsauth.{domain}` CNAME → `{random}.dcv.digicert.com`.</summary>
    public const string DnsCnameToken = "dns-cname-token";

    /// <summary>`_dnsauth.{domain}` TXT containing the token.</summary>
    public const string DnsTxtToken = "dns-txt-token";

    /// <summary>
    /// The panel method's wire word — an exhaustive switch: an unknown
    /// <see cref="CertificateDcvMethod"/> member throws rather than shipping an invalid request.
    /// </summary>
    public static string ToWire(CertificateDcvMethod method) => method switch
    {
        CertificateDcvMethod.Email => Email,
        CertificateDcvMethod.HttpToken => HttpToken,
        CertificateDcvMethod.DnsCnameToken => DnsCnameToken,
        CertificateDcvMethod.DnsTxtToken => DnsTxtToken,
        _ => throw new ArgumentOutOfRangeException(nameof(method), method, "Unknown validation method."),
    };

    /// <summary>The other direction, for DigiCert's own method words (e.g. the method of a retrieved order).</summary>
    public static CertificateDcvMethod? FromWire(string word) => word switch
    {
        Email => CertificateDcvMethod.Email,
        HttpToken => CertificateDcvMethod.HttpToken,
        DnsCnameToken => CertificateDcvMethod.DnsCnameToken,
        DnsTxtToken => CertificateDcvMethod.DnsTxtToken,
        _ => null,
    };
}
