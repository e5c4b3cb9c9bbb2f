using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// The product-facing facts about one DigiCert product: its validation type,
// its orderable terms, and its SAN and wildcard policy.
// OrderValidityYears holds DigiCert's own product 'validity_periods' — YEAR
// counts; they are converted to months at the plugin edge.
public sealed record DigiCertProductInfo(
    string NameId,
    string Name,
    string ValidationType,
    IReadOnlyList<int> OrderValidityYears,
    bool AdditionalNamesAllowed,
    bool WildcardsAllowed);
