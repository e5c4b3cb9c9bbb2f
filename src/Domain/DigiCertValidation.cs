namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// The validation picture CertCentral states on an order: the method the
/// client keeps and every name the order may carry.
/// </summary>
public sealed record DigiCertValidation(
    string OrderDcvMethod,
    IReadOnlyList<DigiCertNameValidation> Names);
