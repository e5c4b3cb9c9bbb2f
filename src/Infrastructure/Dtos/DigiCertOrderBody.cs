using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

/// <summary>Certificate part of the DigiCert order and reissue request bodies (DigiCERT-5.3).</summary>
internal sealed record DigiCertCertificateBodyWire(
    [property: JsonPropertyName("common_name")] string CommonName,
    [property: JsonPropertyName("dns_names"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<string>? DnsNames,
    [property: JsonPropertyName("csr")] string Csr,
    [property: JsonPropertyName("signature_hash")] string SignatureHash)
{
    /// <summary>
    /// Masks the CSR in text output, and leaves out the DNS names and the signature hash as well.
    /// </summary>
    public override string ToString() => "DigiCertCertificateBodyWire { CommonName = " + CommonName + ", Csr = *** }";
}

/// <summary>
/// The /order/certificate body. The complex / premiumDV products require the extra fields;
/// DV products omit organization, contact and the other "complex" fields (DigiCERT-4.3).
/// </summary>
internal sealed record DigiCertOrderBodyWire(
    [property: JsonPropertyName("certificate")] DigiCertCertificateBodyWire Certificate,
    [property: JsonPropertyName("order_validity")] DigiCertOrderValidityWire OrderValidity,
    [property: JsonPropertyName("dcv")] string? Dcv,
    [property: JsonPropertyName("dcv_emails")] IReadOnlyList<DigiCertDcvEmailWire>? DcvEmails,
    [property: JsonPropertyName("organization"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DigiCertOrganizationWire? Organization,
    [property: JsonPropertyName("contact"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DigiCertContactWire? Contact,
    [property: JsonPropertyName("alternative_order_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? AlternativeOrderId,
    [property: JsonPropertyName("payment_method")] string PaymentMethod,
    [property: JsonPropertyName("disable_renewal_notifications")] bool DisableRenewalNotifications,
    [property: JsonPropertyName("renewal_of_order_id"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? RenewalOfOrderId);

/// <summary>
/// One DCV email entry per domain. The mapper fills email_domain with the text after the last
/// separator of email.
/// </summary>
internal sealed record DigiCertDcvEmailWire(
    [property: JsonPropertyName("dns_name")] string DnsName,
    [property: JsonPropertyName("email_domain")] string EmailDomain,
    [property: JsonPropertyName("email")] string Email)
{
    /// <summary>
    /// The address is masked, so only the DNS name is shown.
    /// </summary>
    public override string ToString() => "DigiCertDcvEmailWire { DnsName = " + DnsName + ", Email = *** }";
}

/// <summary>Organization block; DigiCERT also carries the organization contact details here (DigiCERT-4.3).</summary>
internal sealed record DigiCertOrganizationWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("address")] string Address,
    [property: JsonPropertyName("city")] string City,
    [property: JsonPropertyName("region")] string Region,
    [property: JsonPropertyName("postal_code")] string PostalCode,
    [property: JsonPropertyName("country")] string Country,
    [property: JsonPropertyName("telephone")] string Telephone,
    [property: JsonPropertyName("contact")] DigiCertContactWire Contact);

internal sealed record DigiCertContactWire(
    [property: JsonPropertyName("first_name")] string FirstName,
    [property: JsonPropertyName("last_name")] string LastName,
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("telephone")] string Telephone)
{
    /// <summary>
    /// Every field here is personal data, so nothing of the contact is shown.
    /// </summary>
    public override string ToString() => "DigiCertContactWire { *** }";
}

/// <summary>
/// dcv_method is left out when null. skip_approval is always written, and the mapper always sets it
/// to true.
/// </summary>
internal sealed record DigiCertReissueBodyWire(
    [property: JsonPropertyName("certificate")] DigiCertCertificateBodyWire Certificate,
    [property: JsonPropertyName("dcv_method"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? DcvMethod,
    [property: JsonPropertyName("skip_approval")] bool SkipApproval);
