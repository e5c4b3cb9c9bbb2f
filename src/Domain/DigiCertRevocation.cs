using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// The outcome of one revoke: the coarse outcome only.
public sealed record DigiCertRevocation(DigiCertRevokeOutcome Outcome);
