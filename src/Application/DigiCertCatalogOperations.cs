/*
 * Builds the panel's TLS certificate catalogue from CertCentral and tests the account's access.
 * ListAsync reads the product list, then the price table once, then each product's details one
 * call at a time. It hands every product to ToProduct along with the shared price map. A
 * product-list failure refuses the whole call, while a price failure only leaves products without
 * a cost. TestConnectionAsync tells a failed answer from a thrown DigiCertApiException.
 */
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>
/// The two SSL operations that need no service: the catalogue and the
/// connection test.
/// </summary>
internal sealed class DigiCertCatalogOperations
{
    private readonly ILogger _logger;

    public DigiCertCatalogOperations(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The catalogue with its terms and prices — TLS products only: code
    /// signing and document signing carry a different shape and are not
    /// offered by the generic ordering.
    /// </summary>
    public async Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>>
        ListAsync(IDigiCertApi api, CancellationToken ct)
    {
        var list = await api.ListProductsAsync(ct);
        var products = list.Value;
        // A product list that cannot be read refuses the whole catalogue, with its reason chosen
        // by Refusal.
        if (products is null)
        {
            return ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>
                .Refused(Refusal(DigiCertStateReader.Failure(list.Failure)));
        }

        var prices = await PricesAsync(api, ct);
        var catalogue = new List<CertificateProduct>();
        // Ordinal set of ids already taken: a NameId listed twice keeps only its first entry, and
        // the repeats never cost a details call.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var product in products)
        {
            // Short-circuiting means seen.Add runs only after both checks pass, so a non-TLS or
            // malformed entry never claims an id.
            if (!DigiCertProductRules.IsTlsGroup(product.Group)
                || !DigiCertProductRules.IsWellFormedId(product.NameId)
                || !seen.Add(product.NameId))
            {
                continue;
            }

            // One details call per surviving product; a failed one is logged and skips only that
            // product.
            var found = await api.GetProductAsync(product.NameId, ct);
            var details = found.Value;
            if (details is null)
            {
                _logger.LogWarning(
                    "DigiCert product {ProductId} details could not be read ({Code}).",
                    product.NameId,
                    DigiCertStateReader.Failure(found.Failure).Code);
                continue;
            }

            // ToProduct yields null for products with no mapped validation level or no term, and
            // those are left out.
            var offered = ToProduct(product, details, prices);
            if (offered is not null)
            {
                catalogue.Add(offered);
            }
        }

        return ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>
            .Done(catalogue);
    }

    public async Task<PanelConnectionTestResult> TestConnectionAsync(
        IDigiCertApi api,
        CancellationToken ct)
    {
        try
        {
            var outcome = await api.CheckAccessAsync(ct);
            // Any failure result, whatever its kind, reads as an authentication failure.
            return outcome.Failure is null
                ? PanelConnectionTestResult.Connected()
                : PanelConnectionTestResult.Failed(PanelConnectionOutcome.AuthenticationFailed);
        }
        catch (DigiCertApiException exception)
        {
            // Only a thrown DigiCertApiException counts as unreachable; other exceptions propagate
            // to the caller.
            _logger.LogWarning("DigiCert connection test failed ({Kind}).", exception.Kind);
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable);
        }
    }

    /// <summary>
    /// The prices by product, keeping the shortest term a product is sold
    /// on — the term the catalogue offers first. Prices that cannot be
    /// read leave every product without a cost.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, DigiCertPrice>> PricesAsync(
        IDigiCertApi api,
        CancellationToken ct)
    {
        var list = await api.ListPricesAsync(ct);
        var prices = list.Value;
        if (prices is null)
        {
            _logger.LogWarning(
                "DigiCert prices could not be read ({Code}); products are listed without a cost.",
                DigiCertStateReader.Failure(list.Failure).Code);
            // An empty map makes every TryGetValue in ToProduct miss, so no product gets a cost.
            return new Dictionary<string, DigiCertPrice>();
        }

        // For one id priced at 0, 2 and 1 years, the 0-year entry is filtered out and the 1-year
        // entry is kept. The sort is stable, so on equal years the earlier entry wins.
        return prices
            .Where(price => price.Years > 0 && price.Cost >= 0)
            .GroupBy(price => price.NameId, StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(price => price.Years).First(),
                StringComparer.Ordinal);
    }

    private static CertificateProduct? ToProduct(
        DigiCertProduct product,
        DigiCertProductInfo details,
        IReadOnlyDictionary<string, DigiCertPrice> prices)
    {
        var terms = DigiCertProductRules.TermsOf(details.OrderValidityYears);
        if (DigiCertProductRules.LevelOf(details.ValidationType) is not { } level
            || terms.Count == 0)
        {
            return null;
        }

        // A blank name in the details falls back to the name from the product list.
        var name = string.IsNullOrWhiteSpace(details.Name) ? product.Name : details.Name;
        var offered = new CertificateProduct(
            Ref: product.NameId,
            Name: name,
            ValidationLevel: level,
            Coverage: DigiCertProductRules.CoverageOf(
                details.WildcardsAllowed,
                details.AdditionalNamesAllowed),
            MaxSans: DigiCertProductRules.MaxSansOf(details.AdditionalNamesAllowed),
            Terms: terms);

        // The cost is attached only when the first term lasts as many years as the shortest priced
        // term. With a first term of 1 year and a 1-year price, the cost is set. With a shortest
        // price of 2 years, the product is listed without a cost.
        return prices.TryGetValue(product.NameId, out var price)
               && DigiCertProductRules.YearsOf(terms[0]) == price.Years
            ? offered with { Cost = price.Cost, Currency = price.Currency }
            : offered;
    }

    /// <summary>
    /// A not-found failure becomes InvalidState; every other failure keeps the reason it carries.
    /// </summary>
    private static PanelRefusalReason Refusal(DigiCertFailure failure) =>
        failure.Kind is DigiCertFailureKind.NotFound
            ? PanelRefusalReason.InvalidState
            : failure.Reason;
}
