using System.Text.RegularExpressions;
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// The pure product-facing rules about a DigiCert product, encoded once,
// next to one another: the group filter, the id shape, the validation
// level, the coverage, the SAN ceiling and the term conversion.
//
// DigiCert's validation words (DV/OV/EV) are decoded here at the plugin edge.
public static partial class DigiCertProductRules
{
    // The DigiCert product groups that hold TLS certificates. This is an
    // exact, ordinal name filter: a renamed or new DigiCert group is simply
    // not listed (an emptier picker, never a crash).
    private static readonly HashSet<string> TlsGroups = new(StringComparer.Ordinal)
    {
        "dv_ssl_certificate",
        "ssl_certificate",
        "securesite_ssl_certificate",
    };

    // True when the product's group is one the host's TLS picker shows.
    public static bool IsTlsGroup(string group) => group is not null && TlsGroups.Contains(group);

    // Provider IDs are lowercase snake_case labels like "ssl_basic_dv", at
    // most 64 characters. Any other shape is treated as malformed.
    public static bool IsWellFormedId(string productId) =>
        productId is not null && ProductIdPattern().IsMatch(productId);

    // DigiCert validation word → the certificate's validation level.
    // Unknown words report null.
    public static CertificateValidationLevel? LevelOf(string validationType) => validationType switch
    {
        "DV" => CertificateValidationLevel.Dv,
        "OV" => CertificateValidationLevel.Ov,
        "EV" => CertificateValidationLevel.Ev,
        _ => null,
    };

    // The coverage classification of a product.
    public static CertificateCoverage CoverageOf(bool wildcardsAllowed, bool additionalNamesAllowed)
    {
        // Wildcard is checked first, so a product allowing both wildcards and additional names
        // reports Wildcard, never Multi.
        if (wildcardsAllowed)
        {
            return CertificateCoverage.Wildcard;
        }

        // Multi needs additional names without wildcards; neither flag gives Single.
        return additionalNamesAllowed ? CertificateCoverage.Multi : CertificateCoverage.Single;
    }

    // The per-order SAN ceiling for this product: none without
    // additional-names support, otherwise the fixed maximum.
    public const int MaxAdditionalNames = 250;

    /// <summary>
    /// For example, true gives 250 and false gives 0; the ceiling is the same for every product.
    /// </summary>
    public static int MaxSansOf(bool additionalNamesAllowed) =>
        additionalNamesAllowed ? MaxAdditionalNames : 0;

    // Months per validity year (DigiCert validity_periods are year counts).
    private const int MonthsPerYear = 12;

    // DigiCert's product validity_periods are YEAR counts; the host works in
    // MONTHS. Convert at the edge — drop malformed (non-positive) years,
    // dedupe, and order the months so the result is stable.
    public static IReadOnlyList<int> TermsOf(IEnumerable<int> years) =>
        years.Where(year => year > 0).Distinct().Order().Select(year => year * MonthsPerYear).ToList();

    // The reverse direction of TermsOf. A non-whole-year month count (not a
    // multiple of 12) or a non-positive one reports null so the caller treats
    // it as unknown rather than guessing.
    public static int? YearsOf(int termMonths) =>
        termMonths > 0 && termMonths % MonthsPerYear == 0 ? termMonths / MonthsPerYear : null;

    /// <summary>
    /// Only lowercase ASCII letters, digits and underscores, 1 to 64 of them: an empty id,
    /// uppercase, hyphens or dots fail. CultureInvariant keeps matching independent of the current
    /// culture.
    /// </summary>
    [GeneratedRegex("^[a-z0-9_]{1,64}$", RegexOptions.CultureInvariant)]
    private static partial Regex ProductIdPattern();
}
