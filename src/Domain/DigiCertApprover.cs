namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// One person DigiCert will accept as the approver of a validated order.
///
/// The mail is personal data and never appears in the printed form.
/// </summary>
public sealed record DigiCertApprover(string Name, string Email)
{
    /// <summary>
    /// The generated record ToString would print Email, so this override masks it.
    /// </summary>
    public override string ToString() => $"DigiCertApprover {{ Name = {Name}, Email = *** }}";
}
