namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// A DigiCert catalog product — an immutable pulled value owned by the
// plugin. NameId is DigiCert's own handle (name_id, e.g. "ssl_basic"): it is
// kept opaque here and never parsed.
public sealed record DigiCertProduct(string NameId, string Name, string Group);
