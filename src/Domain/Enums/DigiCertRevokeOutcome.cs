/*
 * Revocation outcomes, numbered from 1, so a default zero names neither.
 */
namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

public enum DigiCertRevokeOutcome
{
    Revoked = 1,
    Requested,
}
