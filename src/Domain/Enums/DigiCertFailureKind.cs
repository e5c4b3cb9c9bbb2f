/*
 * Two failure kinds, numbered from 1, so a default zero matches neither.
 */
namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

public enum DigiCertFailureKind
{
    NotFound = 1,
    Refused,
}
