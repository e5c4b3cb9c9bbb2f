/*
 * Classifies failed DigiCert API calls; values start at 1, so 0 is unnamed.
 */
namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

public enum DigiCertApiFailureKind
{
    Unexpected = 1,
    RateLimited,
    ServerError,
    Unreachable,
    TimedOut,
}
