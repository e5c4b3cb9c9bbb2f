namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// One priced term of a DigiCert product — an immutable pulled value owned
// by the plugin. NameId is DigiCert's own purchase handle: it is opaque here
// and never parsed. Cost is given in Currency.
public sealed record DigiCertPrice(string NameId, int Years, decimal Cost, string Currency);
