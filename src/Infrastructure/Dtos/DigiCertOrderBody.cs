/*
 * Declares the JSON shapes of the certificate, DCV email and contact parts of DigiCert request
 * bodies, with wire names fixed by JsonPropertyName attributes.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

/// <summary>Certificate part of the DigiCert order and reissue request bodies.</summary>
internal sealed record DigiCertCertificateBodyWire(
    [property: JsonPropertyName("common_name")] string CommonName,
    [property: JsonPropertyName("dns_names"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<string>? DnsNames,
    [property: JsonPropertyName("csr")] string Csr,
    [property: JsonPropertyName("signature_hash")] string SignatureHash)
{
    /// <summary>
    /// Replaces the record's generated text so the CSR is shown as *** instead of its content.
    /// </summary>
    public override string ToString() => "DigiCertCertificateBodyWire { CommonName = " + CommonName + ", Csr = *** }";
}

internal sealed record DigiCertDcvEmailWire(
    [property: JsonPropertyName("dns_name")] string DnsName,
    [property: JsonPropertyName("email_domain")] string EmailDomain,
    [property: JsonPropertyName("email")] string Email)
{
    /// <summary>
    /// The email is masked in the string form, while the DNS name stays visible.
    /// </summary>
    public override string ToString() => "DigiCertDcvEmailWire { DnsName = " + DnsName + ", Email = *** }";
}

internal sealed record DigiCertContactWire(
    [property: JsonPropertyName("first_name")] string FirstName,
    [property: JsonPropertyName("last_name")] string LastName,
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("telephone")] string Telephone)
{
    /// <summary>
    /// Every contact field is masked in the string form.
    /// </summary>
    public override string ToString() => "DigiCertContactWire { *** }";
}
