using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Hostpanel.Sdk.Plugins.Certificates;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>
/// A certificate's PEM bundle from DigiCert: one leaf followed by its authorities.
/// </summary>
/// <remarks>
/// The package owns parsing, so the leaf and the chain come out as one bundle. The leaf is the one certificate that is
/// not an authority; the chain follows its issuers among the others as far as they go, ordered for the host to serve.
/// A bundle with no leaf or with two leaves, with a private key or with anything but certificates is refused.
/// </remarks>
internal static class DigiCertPemBundle
{
    private const string CertificateLabel = "CERTIFICATE";

    private const string PrivateKeyMarker = "PRIVATE KEY";

    // The most certificates a bundle may hold; one more refuses it.
    private const int MaxCertificates = 10;

    public static IssuedCertificate? TryRead(string? pem)
    {
        // Text that mentions a private key anywhere, even outside a PEM block, is refused before
        // anything is parsed.
        if (string.IsNullOrWhiteSpace(pem) || pem.Contains(PrivateKeyMarker, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Declared outside the try so the finally disposes every parsed certificate, including
        // those left when parsing stops partway or no leaf is found.
        var certificates = new List<X509Certificate2>();
        try
        {
            // The list pattern needs exactly one certificate that is not an authority; none or two
            // give null. The serial is upper-cased and both dates are converted to UTC.
            return TryParseAll(pem, certificates)
                && certificates.Where(certificate => !IsAuthority(certificate)).ToList() is [{ } leaf]
                    ? new IssuedCertificate(
                        leaf.ExportCertificatePem(),
                        string.Join('\n', Chain(leaf, certificates).Select(certificate => certificate.ExportCertificatePem())),
                        leaf.SerialNumber.ToUpperInvariant(),
                        new DateTimeOffset(leaf.NotBefore.ToUniversalTime(), TimeSpan.Zero),
                        new DateTimeOffset(leaf.NotAfter.ToUniversalTime(), TimeSpan.Zero))
                    : null;
        }
        finally
        {
            foreach (var certificate in certificates)
            {
                certificate.Dispose();
            }
        }
    }

    private static bool TryParseAll(string pem, List<X509Certificate2> certificates)
    {
        var rest = pem.AsSpan();
        while (PemEncoding.TryFind(rest, out var fields))
        {
            var label = rest[fields.Label];
            // A block that is not a certificate refuses the whole bundle, and so does an eleventh
            // certificate. Text between blocks is skipped by TryFind.
            if (!label.SequenceEqual(CertificateLabel) || certificates.Count is MaxCertificates)
            {
                return false;
            }

            var der = new byte[fields.DecodedDataLength];
            if (!Convert.TryFromBase64Chars(rest[fields.Base64Data], der, out _))
            {
                return false;
            }

            try
            {
                certificates.Add(new X509Certificate2(der));
            }
            catch (CryptographicException)
            {
                return false;
            }

            // Move past this block; the loop ends when no further block is found.
            rest = rest[fields.Location.End.Value..];
        }

        // Text with no PEM block at all is refused.
        return certificates.Count > 0;
    }

    /// <summary>
    /// A certificate without a basic constraints extension, or with CA unset, counts as a leaf.
    /// </summary>
    private static bool IsAuthority(X509Certificate2 certificate) =>
        certificate.Extensions.OfType<X509BasicConstraintsExtension>().Any(static extension => extension.CertificateAuthority);

    private static List<X509Certificate2> Chain(X509Certificate2 leaf, List<X509Certificate2> certificates)
    {
        var chain = new List<X509Certificate2>();
        var current = leaf;
        // The length bound and the Contains check mean a loop of issuers cannot repeat forever.
        while (chain.Count < certificates.Count)
        {
            // Only the raw issuer and subject names are matched; signatures are not checked. A
            // self-signed root names itself, and the ReferenceEquals test stops it from matching
            // itself, so the chain ends there.
            var signer = certificates.FirstOrDefault(candidate =>
                !ReferenceEquals(candidate, current)
                && !chain.Contains(candidate)
                && IsAuthority(candidate)
                && candidate.SubjectName.RawData.AsSpan().SequenceEqual(current.IssuerName.RawData));
            if (signer is null)
            {
                // Authorities that do not connect to the leaf are left out of the chain.
                break;
            }

            chain.Add(signer);
            current = signer;
        }

        return chain;
    }
}
