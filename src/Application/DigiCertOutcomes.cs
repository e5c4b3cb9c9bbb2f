using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>
/// Turns a <see cref="DigiCertFailure"/> into the outcome values the
/// operation surfaces return.
/// </summary>
/// <remarks>
/// A not-found failure stays not-found; every other failure becomes a
/// refusal carrying its reason.
/// </remarks>
internal static class DigiCertOutcomes
{
    /// <summary>
    /// NotFound stays a not-found outcome so callers can tell "no order" apart from an error. Every
    /// other kind becomes a refusal carrying the failure's reason.
    /// </summary>
    public static ValueResult<T, PanelRefusalReason> Value<T>(DigiCertFailure failure)
        where T : class => failure.Kind switch
        {
            DigiCertFailureKind.NotFound => ValueResult<T, PanelRefusalReason>.NotFound(),
            _ => ValueResult<T, PanelRefusalReason>.Refused(failure.Reason),
        };

    /// <summary>
    /// This is the same mapping for operations that return no value.
    /// </summary>
    public static PanelActionResult Action(DigiCertFailure failure) => failure.Kind switch
    {
        DigiCertFailureKind.NotFound => PanelActionResult.NotFound(),
        _ => PanelActionResult.Refused(failure.Reason),
    };
}
