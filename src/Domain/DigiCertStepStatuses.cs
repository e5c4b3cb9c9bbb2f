using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// The validation-step statuses CertCentral reports, as words in the text
/// tables. A pending or unapproved step and an approved one are the
/// progress picture; a rejected or expired one asks for a fresh step.
/// </summary>
public static class DigiCertStepStatuses
{
    /// <summary>
    /// ToStatus matches these words ordinally and case-sensitively, so "Pending" maps to null. Two
    /// words share each SDK status except approved, so the status alone cannot tell them apart.
    /// </summary>
    public const string Pending = "pending";
    public const string Unapproved = "unapproved";
    public const string Approved = "approved";
    public const string Rejected = "rejected";
    public const string Expired = "expired";

    /// <summary>
    /// The SDK status a word maps to, or null where the word is not one
    /// the adapter knows.
    /// </summary>
    public static CertificateValidationStepStatus? ToStatus(string word) =>
        word switch
        {
            Pending or Unapproved => CertificateValidationStepStatus.Pending,
            Approved              => CertificateValidationStepStatus.Approved,
            Rejected or Expired   => CertificateValidationStepStatus.Failed,
            _                     => null
        };
}
