using Hostpanel.Sdk.Plugins.Certificates;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// THE person the order is placed for — DigiCert's two name fields. A surname can legitimately be one word,
/// and no completeness rule of ours refuses what the host's billing input allows.
/// </summary>
/// <param name="First">The given-name reading.</param>
/// <param name="Last">The family-name reading.</param>
public sealed record DigiCertPersonName(string First, string Last)
{
    /// <summary>
    /// Given/family when the panel supplied BOTH; otherwise the first-space split of
    /// <see cref="CertificateOrganizationContact.ContactName"/>, or null when it has no break either.
    /// </summary>
    public static DigiCertPersonName? Of(CertificateOrganizationContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);

        // A whitespace-only half trims to empty and counts as missing. A single supplied half is
        // dropped in favour of splitting ContactName.
        string? given = contact.GivenName?.Trim();
        string? family = contact.FamilyName?.Trim();
        return string.IsNullOrEmpty(given) || string.IsNullOrEmpty(family)
            ? TrySplit(contact.ContactName)
            : new DigiCertPersonName(given, family);
    }

    /// <summary>
    /// <paramref name="fullName"/> cut at its FIRST space — leading word → First, remainder (words
    /// kept whole) → Last. Null when there is no internal break, so a single-word name can never land in Last.
    /// </summary>
    public static DigiCertPersonName? TrySplit(string? fullName)
    {
        string? trimmed = fullName?.Trim();
        if (string.IsNullOrEmpty(trimmed))
        {
            return null;
        }

        // Only a plain space breaks the name, not a tab. "A B C" gives First "A", Last "B C".
        int breakAt = trimmed.IndexOf(' ', StringComparison.Ordinal);
        // With no space, breakAt + 1 is 0, so rest is the whole name; the breakAt < 0 test below
        // is what refuses it. Extra spaces after the break are trimmed: "A   B" gives Last "B".
        string rest = trimmed[(breakAt + 1)..].Trim();
        return breakAt < 0 || rest.Length == 0 ? null : new DigiCertPersonName(trimmed[..breakAt], rest);
    }

    /// <inheritdoc />
    public override string ToString() => "DigiCertPersonName { *** }";
}
