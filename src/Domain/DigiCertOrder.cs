namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The fields of an order response the plugin reads.</summary>
/// <param name="Id">DigiCert's numeric order id — the value the panel's <c>provisioningRef</c> carries.</param>
/// <param name="Status">A <see cref="DigiCertOrderStatuses"/> name, reconciled onto the panel vocabulary.</param>
/// <param name="CertificateId">DigiCert's per-CERTIFICATE id.</param>
public sealed record DigiCertOrder(long Id, string Status, long? CertificateId);
