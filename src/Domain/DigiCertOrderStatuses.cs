using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The <c>status</c> words a DigiCert order response carries, and their panel reconciliation.</summary>
public static class DigiCertOrderStatuses
{
    /// <summary>A domain name's control has not been validated.</summary>
    public const string NeedsApproval = "needs_approval";

    /// <summary>An order placed but not yet validated.</summary>
    public const string Pending = "pending";

    /// <summary>An order whose validation is under review.</summary>
    public const string Processing = "processing";

    /// <summary>Placed and waiting for pickup.</summary>
    public const string WaitingPickup = "waiting_pickup";

    /// <summary>A reissue awaiting validation; the certificate it replaces remains in force until the new one issues.</summary>
    public const string ReissuePending = "reissue_pending";

    /// <summary>The certificate content is usable.</summary>
    public const string Issued = "issued";

    /// <summary>A definitive refusal.</summary>
    public const string Rejected = "rejected";

    /// <summary>The certificate ceased to be valid through the revocation path.</summary>
    public const string Revoked = "revoked";

    /// <summary>The applicant canceled the order — terminal and distinct from a rejection.</summary>
    public const string Canceled = "canceled";

    /// <summary>The order has expired.</summary>
    public const string Expired = "expired";

    /// <summary>
    /// A status word's panel twin, or <c>null</c> for a word the vocabulary has no twin for — an unmapped word is a
    /// failure to RECONCILE, never a "pending" assumption. <see cref="WaitingPickup"/> and
    /// <see cref="ReissuePending"/> fold onto the panel's Pending: both are "validation has not yet
    /// produced a definitive result", which is exactly what the panel word means.
    /// </summary>
    public static CertificateStatus? ToStatus(string word) => word switch
    {
        NeedsApproval => CertificateStatus.AwaitingValidation,
        WaitingPickup or Pending or Processing => CertificateStatus.Pending,
        ReissuePending => CertificateStatus.Pending,
        Issued => CertificateStatus.Issued,
        Rejected => CertificateStatus.Rejected,
        Revoked => CertificateStatus.Revoked,
        Canceled => CertificateStatus.Cancelled,
        Expired => CertificateStatus.Expired,
        _ => null,
    };

    /// <summary>
    /// Whether a status word marks an order DigiCert will still CANCEL — the four in-flight states. Null/empty
    /// answers false: an order whose status was never read cannot be asserted cancellable.
    /// </summary>
    public static bool IsCancellable(string? word) =>
        word is NeedsApproval or Pending or Processing or WaitingPickup;
}
