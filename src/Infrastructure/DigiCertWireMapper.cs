/*
 * Turns DigiCert API response records into domain values and builds the JSON request bodies for
 * new orders and reissues. The reading methods replace missing lists with empty ones and missing
 * strings with empty text. They also drop catalog and price entries that lack the keys they need.
 * The new-order ToBody shares the Certificate helper with the reissue body and calls DcvEmails,
 * Organization and Contact. Organization itself calls Contact, so the organization block and the
 * top-level contact come from the same order data. The class holds no state beyond one constant.
 */
using System.Collections.Generic;
using System.Linq;
using Hostpanel.Sdk.Plugins.Certificates;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>
/// Converts DigiCert wire DTOs into domain values and builds the order request body.
/// </summary>
internal static class DigiCertWireMapper
{
    /// <summary>
    /// Approver emails are split at the last occurrence of this character to get their email
    /// domain.
    /// </summary>
    private const char AddressSeparator = '@';

    /// <summary>
    /// A missing status becomes empty text, and the certificate id stays null when the response has
    /// no certificate object.
    /// </summary>
    public static DigiCertOrder ToOrder(DigiCertOrderWire wire) =>
        new(wire.Id, wire.Status ?? string.Empty, wire.Certificate?.Id);

    public static DigiCertValidation ToValidation(DigiCertValidationWire wire) =>
        new(
            wire.OrderDcvMethod,
            (wire.DnsNameValidations ?? [])
                .Select(entry => new DigiCertNameValidation(entry.Status ?? string.Empty, entry.Method, entry.DnsNames ?? [], entry.BaseDomain))
                .ToList());

    /// <summary>The product catalog keeps only entries that carry a name id.</summary>
    public static IReadOnlyList<DigiCertProduct> ToProducts(DigiCertProductsWire wire) =>
        (wire.Products ?? [])
        .Where(product => !string.IsNullOrWhiteSpace(product.NameId))
        .Select(product => new DigiCertProduct(product.NameId ?? string.Empty, product.Name ?? string.Empty, product.GroupName ?? string.Empty))
        .ToList();

    /// <summary>
    /// When the response omits the name id, the id the caller asked for is used instead; missing
    /// flags read as false and missing validity years as an empty list.
    /// </summary>
    public static DigiCertProductInfo ToProductInfo(string nameId, DigiCertProductInfoWire wire) =>
        new(
            wire.NameId ?? nameId,
            wire.Name ?? string.Empty,
            wire.ValidationType,
            wire.AllowedOrderValidityYears ?? [],
            wire.AdditionalDnsNamesAllowed ?? false,
            wire.AllowedWildcards ?? false);

    /// <summary>
    /// Lists per-product, per-lifetime costs, skipping products without a name id
    /// and prices without a three-letter currency code.
    /// </summary>
    public static IReadOnlyList<DigiCertPrice> ToPrices(DigiCertPricingWire wire)
    {
        var prices = new List<DigiCertPrice>();
        foreach (var product in wire.StandardPrices ?? [])
        {
            if (string.IsNullOrWhiteSpace(product.NameId)) continue;
            foreach (var term in product.Prices ?? [])
            {
                // The currency is trimmed and upper-cased before the check, so " usd " is kept as
                // "USD" while "US$" or a two-letter code skips that price.
                var currency = term.Currency?.Trim().ToUpperInvariant();
                if (currency is not { Length: 3 } || !currency.All(char.IsAsciiLetterUpper)) continue;
                prices.Add(new DigiCertPrice(product.NameId, term.Lifetime, term.Cost, currency));
            }
        }
        return prices;
    }

    /// <summary>
    /// Builds the order body; organization and contact data are included only when the
    /// order carries an organization and a contact name.
    /// </summary>
    public static DigiCertOrderBodyWire ToBody(DigiCertNewOrder order) => new(
        Certificate(order.CommonName, order.Sans, order.Csr),
        new DigiCertOrderValidityWire(order.Years),
        order.DcvMethod,
        DcvEmails(order),
        Organization(order),
        Contact(order),
        order.AlternativeOrderId,
        DigiCertWireWords.PaymentBalance,
        true,
        order.RenewalOfOrderId);

    public static DigiCertReissueBodyWire ToBody(DigiCertReissue reissue) => new(
        Certificate(reissue.CommonName, reissue.Sans, reissue.Csr),
        reissue.DcvMethod,
        true);

    /// <summary>
    /// An empty SAN list becomes null, so the dns_names property is left out of the JSON by its
    /// WhenWritingNull attribute.
    /// </summary>
    private static DigiCertCertificateBodyWire Certificate(string commonName, IReadOnlyList<string> sans, string csr) =>
        new(commonName, sans.Count == 0 ? null : sans, csr, DigiCertWireWords.SignatureHash);

    /// <summary>Per-domain DCV email addresses from the approver list, when the caller supplied them.</summary>
    private static IReadOnlyList<DigiCertDcvEmailWire>? DcvEmails(DigiCertNewOrder order)
    {
        var emails = new List<DigiCertDcvEmailWire>();
        foreach (var approver in order.Approvers)
        {
            var at = approver.Email.LastIndexOf(AddressSeparator);
            // This rejects a missing separator, an empty local part and a separator at the very
            // end.
            if (at <= 0 || at >= approver.Email.Length - 1) continue;
            emails.Add(new DigiCertDcvEmailWire(approver.Name, approver.Email[(at + 1)..], approver.Email));
        }

        // When no approver gives a usable address, the result is null rather than an empty list.
        return emails.Count == 0 ? null : emails;
    }

    /// <summary>DigiCert's organization block also carries the organization contact details.</summary>
    private static DigiCertOrganizationWire? Organization(DigiCertNewOrder order)
    {
        var organization = order.Organization;
        // Contact is only consulted when an organization exists; without both an organization and
        // a contact name, no organization block is built.
        var contact = organization is null ? null : Contact(order);
        if (organization is null || contact is null) return null;
        // Region and postal code default to empty text, and the country code is sent in lower
        // case.
        return new DigiCertOrganizationWire(
            organization.OrganizationName,
            organization.AddressLine,
            organization.City,
            organization.Region ?? string.Empty,
            organization.PostalCode ?? string.Empty,
            organization.CountryCode.ToLowerInvariant(),
            organization.Phone,
            contact);
    }

    /// <summary>Organization contact, split into the first/last names DigiCert expects.</summary>
    private static DigiCertContactWire? Contact(DigiCertNewOrder order)
    {
        var organization = order.Organization;
        // The contact name is ignored without an organization, because the contact's email and
        // phone are read from the organization.
        var name = organization is null ? null : order.ContactName;
        if (organization is null || name is null) return null;
        return new DigiCertContactWire(name.First, name.Last, organization.ContactEmail, organization.ContactPhone);
    }
}
