using System.Net;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;

/// <summary>
/// A call to CertCentral the adapter could not carry out or could not
/// understand: a transport failure, a reply that names an error, a body in
/// no shape the adapter knows. The <see cref="Kind"/> says which; the
/// message names what was attempted and what came back.
/// </summary>
public sealed class DigiCertApiException : Exception
{
    /// <summary>
    /// For failures with no HTTP status to report. The problem should carry no closing full stop,
    /// because the message adds one.
    /// </summary>
    public DigiCertApiException(
        DigiCertApiFailureKind kind,
        string operation,
        string problem)
        : base($"DigiCert {operation}: {problem}.")
    {
        Kind = kind;
    }

    /// <summary>
    /// The status is written as its number, such as 404.
    /// </summary>
    public DigiCertApiException(
        DigiCertApiFailureKind kind,
        string operation,
        HttpStatusCode httpStatus,
        string problem)
        : base($"DigiCert {operation} failed with HTTP {(int)httpStatus}: {problem}.")
    {
        Kind = kind;
    }

    public DigiCertApiFailureKind Kind { get; }
}
