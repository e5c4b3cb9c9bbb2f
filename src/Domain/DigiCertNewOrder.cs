using Hostpanel.Sdk.Plugins.Certificates;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// The product-scoped shape of one DigiCert order body (<c>POST /order/certificate/{product_name_id}</c>).
/// </summary>
public sealed class DigiCertNewOrder(
    string productId,
    int years,
    string csr,
    string commonName,
    IReadOnlyList<string> sans,
    string dcvMethod,
    IReadOnlyList<DigiCertApprover> approvers,
    CertificateOrganizationContact organization,
    DigiCertPersonName contactName,
    string alternativeOrderId,
    long? renewalOfOrderId)
{
    /// <summary>The product name id the request is scoped to — DigiCert's wire word for the "product code".</summary>
    public string ProductId { get; } = productId;

    /// <summary>The validity period; DigiCert's field is <c>period</c>, measured in years.</summary>
    public int Years { get; } = years;

    /// <summary>The base64 PEM CSR (body field <c>csr</c>) — the agent keeps its private key.</summary>
    public string Csr { get; } = csr;

    /// <summary>The name the certificate covers for browsers — the wildcard SAN for a wildcard order.</summary>
    public string CommonName { get; } = commonName;

    /// <summary>Additional names the certificate covers.</summary>
    public IReadOnlyList<string> Sans { get; } = sans;

    /// <summary>One of <see cref="DigiCertDcvMethods"/>' words.</summary>
    public string DcvMethod { get; } = dcvMethod;

    /// <summary>
    /// The applicant's validation-email choice for an <see cref="DigiCertDcvMethods.Email"/> order (body field
    /// <c>approver_emails</c>) — one entry per <see cref="Sans"/> name, positionally: the panel's chosen address for
    /// each name when supplied, empty (DigiCert's own pick) otherwise. Ignored for every other method.
    /// </summary>
    public IReadOnlyList<DigiCertApprover> Approvers { get; } = approvers;

    /// <summary>The applicant's organization contact.</summary>
    public CertificateOrganizationContact Organization { get; } = organization;

    /// <summary>The applicant's given/family name.</summary>
    public DigiCertPersonName ContactName { get; } = contactName;

    /// <summary>
    /// The panel's service reference as a lowercase-hex SHA-256 tag (<see cref="DigiCertOrderReference.AlternativeOrderId"/>,
    /// 64 chars) — findable later through <c>GET /order?alternative_order_id=</c>.
    /// </summary>
    public string AlternativeOrderId { get; } = alternativeOrderId;

    /// <summary>DigiCert's own renewal link to the RETIRING order's numeric id (body field <c>renewal_of_order_id</c>), when this order renews one.</summary>
    public long? RenewalOfOrderId { get; } = renewalOfOrderId;

    /// <inheritdoc />
    public override string ToString() => $"DigiCertNewOrder {{ ProductId = {ProductId}, Years = {Years}, " +
                                         "Csr = ***, Contacts = *** }";
}
