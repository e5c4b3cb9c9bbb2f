// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum PanelRefusalReason
{
    BadRequest,
    Forbidden,
    InvalidCsr,
    InvalidDcvMethod,
    InvalidInput,
    InvalidState,
    NotFound,
    NotIssued,
    NotReady,
    Unauthorized,
    Unavailable,
    Unclassified,
}

public enum PanelOperationOutcome
{
    Done,
    AlreadyDone,
    Pending,
    NotFound,
    Refused,
}

public enum PanelConnectionOutcome
{
    Connected,
    AuthenticationFailed,
    Unreachable,
}

public enum CertificateStatus
{
    Pending,
    Configuration,
    AwaitingValidation,
    AwaitingReissue,
    Issued,
    Rejected,
    Revoked,
    Cancelled,
    Expired,
}

public enum CertificateValidationStepStatus
{
    Pending,
    Approved,
    Failed,
}

public enum CertificateDcvMethod
{
    Email,
    HttpToken,
    DnsCnameToken,
    DnsTxtToken,
}

public enum CertificateValidationLevel
{
    Dv,
    Ov,
    Ev,
}

public enum CertificateCoverage
{
    Single,
    Multi,
    Wildcard,
}

public enum PluginHttpFault
{
    TimedOut,
    Unreachable,
    BodyTooLarge,
    UnexpectedHost,
}
