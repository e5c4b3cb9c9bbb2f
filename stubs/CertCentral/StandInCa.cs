// Stand-in for DigiCert's CertCentral: the certificate authority behind it, made at start.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertCentral;

/// <summary>A root and an intermediate made at start; the intermediate signs every issued certificate.</summary>
internal sealed class StandInCa
{
    private readonly X509Certificate2 _intermediate;

    public StandInCa()
    {
        var now = DateTimeOffset.UtcNow;
        var root = Authority("CN=CertCentral Stand-in Root", null, now.AddYears(20));
        _intermediate = Authority("CN=CertCentral Stand-in Intermediate", root, now.AddYears(10));
    }

    /// <summary>A leaf for the CSR's key and the order's names, with the intermediate after it; no root, no key.</summary>
    public string Issue(CertificateRequest csr, IReadOnlyList<string> names, int years)
    {
        var request = new CertificateRequest(new X500DistinguishedName("CN=" + names[0]), csr.PublicKey,
            HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        var san = new SubjectAlternativeNameBuilder();
        foreach (var name in names)
        {
            san.AddDnsName(name);
        }

        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_intermediate, true, false));
        var now = DateTimeOffset.UtcNow;
        var notAfter = now.AddYears(years) < _intermediate.NotAfter ? now.AddYears(years) : _intermediate.NotAfter;
        // The CSR's key may be of another algorithm than the intermediate's, so the signer is named.
        using var signer = _intermediate.GetECDsaPrivateKey()!;
        using var leaf = request.Create(_intermediate.SubjectName, X509SignatureGenerator.CreateForECDsa(signer),
            now.AddMinutes(-1), notAfter, Serial());
        return leaf.ExportCertificatePem() + "\n" + _intermediate.ExportCertificatePem() + "\n";
    }

    /// <summary>The self-signed TLS certificate the stand-in serves under the API's host name.</summary>
    public static X509Certificate2 TlsCertificate(string host)
    {
        // The real CertCentral host presents a publicly trusted chain. This certificate is
        // self-signed, so a client gets through only if it overlooks chain errors, as
        // PanelTransport in the example does.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName(host);
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private static X509Certificate2 Authority(string subject, X509Certificate2? issuer, DateTimeOffset notAfter)
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, issuer is not null, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        var notBefore = DateTimeOffset.UtcNow.AddMinutes(-5);
        if (issuer is null)
        {
            return request.CreateSelfSigned(notBefore, notAfter);
        }

        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(issuer, true, false));
        using var signed = request.Create(issuer, notBefore, notAfter, Serial());
        return signed.CopyWithPrivateKey(key);
    }

    private static byte[] Serial()
    {
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] &= 0x7F;
        return serial;
    }
}
