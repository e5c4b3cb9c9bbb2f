/*
 * Wraps the "standard_prices" array, each entry pairing a product name_id with its prices.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertPricingWire(
    [property: JsonPropertyName("standard_prices")] IReadOnlyList<DigiCertProductPriceWire> StandardPrices);
