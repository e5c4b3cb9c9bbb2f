namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The shape of one <c>GET /domain/{domain}</c> answer, in the vocabulary the plugin branches on.</summary>
/// <param name="Status"><c>active</c> when the organization may use the domain in a certificate; <c>pending</c> while
/// its validation is owed — this is the account's STANDING domain state, not a per-request validation.</param>
/// <param name="Method">The domain's last DCV method, when the organization has validated it before.</param>
/// <param name="DnsNames">
/// The names the validation covers — one of them may be the wildcard — under <see cref="BaseDomain"/>.
/// </param>
/// <param name="BaseDomain">The apex the URL names, kept so the plugin can compare the answer against what it asked.</param>
public sealed record DigiCertNameValidation(
    string Status,
    string? Method,
    IReadOnlyList<string> DnsNames,
    string BaseDomain);
