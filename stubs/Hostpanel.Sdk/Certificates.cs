// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Certificates;

/// <summary>The operations the panel calls on a certificate provisioning plug-in.</summary>
public interface IProvisioningCertificatePlugin
{
    Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>> ListProductsAsync(
        CertificateCatalogContext context, CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(CertificateOrderContext context,
        CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindOrderAsync(CertificateFindContext context,
        CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> GetStatusAsync(PanelAccountContext context,
        CancellationToken ct);

    Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(PanelAccountContext context,
        CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(CertificateReissueContext context,
        CancellationToken ct);

    Task<ValueResult<CertificateOrderState, PanelRefusalReason>> RenewAsync(CertificateRenewContext context,
        CancellationToken ct);

    Task<PanelActionResult> CancelAsync(CertificateActionContext context, CancellationToken ct);

    Task<PanelActionResult> RevokeAsync(CertificateActionContext context, CancellationToken ct);

    Task<PanelConnectionTestResult> TestServerConnectionAsync(PanelTestConnectionContext context, CancellationToken ct);
}

/// <summary>A request for the products a server offers.</summary>
public sealed record CertificateCatalogContext(PanelServerConnection Server);

/// <summary>How the names of an order are validated, with the approver address chosen per name.</summary>
public sealed record CertificateDcv(CertificateDcvMethod Method, IReadOnlyDictionary<string, string>? ApproverEmails = null)
{
    public string? ApproverEmailFor(string name) => ApproverEmails?.GetValueOrDefault(name);
}

/// <summary>The organisation an order is placed for, and its contact.</summary>
public sealed record CertificateOrganizationContact(
    string OrganizationName,
    string AddressLine,
    string City,
    string? Region,
    string? PostalCode,
    string CountryCode,
    string Phone,
    string? ContactName,
    string ContactEmail,
    string ContactPhone,
    string? GivenName = null,
    string? FamilyName = null);

/// <summary>A new order for a panel service.</summary>
public sealed record CertificateOrderContext(
    PanelServerConnection Server,
    string ServiceReference,
    string ProductId,
    int TermMonths,
    string CsrPem,
    string CommonName,
    IReadOnlyList<string> Sans,
    CertificateDcv Dcv,
    CertificateOrganizationContact? Organization = null);

/// <summary>A lookup of the order placed for a panel service.</summary>
public sealed record CertificateFindContext(PanelServerConnection Server, string ServiceReference);

/// <summary>A reissue of a service's certificate under a new CSR.</summary>
public sealed record CertificateReissueContext(
    PanelServerConnection Server,
    PanelService Service,
    string CsrPem,
    string? CommonName,
    IReadOnlyList<string> Sans,
    CertificateDcv Dcv);

/// <summary>A renewal: a new order that replaces the one the previous reference names.</summary>
public sealed record CertificateRenewContext(CertificateOrderContext Order, string? PreviousProvisioningRef);

/// <summary>An action on a service's certificate, such as cancel or revoke.</summary>
public sealed record CertificateActionContext(PanelServerConnection Server, PanelService Service, string? Reason = null);

/// <summary>A product the panel can offer.</summary>
public sealed record CertificateProduct(
    string Ref,
    string Name,
    CertificateValidationLevel ValidationLevel,
    CertificateCoverage Coverage,
    int MaxSans,
    IReadOnlyList<int> Terms)
{
    public decimal? Cost { get; init; }

    public string? Currency { get; init; }
}

/// <summary>Where an order stands, with the validation steps still owed.</summary>
public sealed record CertificateOrderState(
    string ProvisioningRef,
    CertificateStatus Status,
    IReadOnlyList<CertificateValidationStep> Steps);

/// <summary>One name's validation, with the record that performs it when one is owed.</summary>
public sealed record CertificateValidationStep(
    string DnsName,
    CertificateDcvMethod? Method,
    CertificateValidationStepStatus Status)
{
    public string? HttpUrl { get; init; }

    public string? HttpContent { get; init; }

    public string? CnameHost { get; init; }

    public string? CnameTarget { get; init; }

    public string? TxtRecordName { get; init; }

    public string? TxtRecordValue { get; init; }
}

/// <summary>An issued certificate: the leaf, its chain, and its serial and dates.</summary>
public sealed record IssuedCertificate(
    string CertificatePem,
    string ChainPem,
    string SerialNumber,
    DateTimeOffset NotBefore,
    DateTimeOffset NotAfter);
