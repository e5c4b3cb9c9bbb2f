namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The answer to a placed order.</summary>
/// <param name="OrderId">DigiCert's numeric order id.</param>
public sealed record DigiCertPlacedOrder(long OrderId);
