/*
 * Pairs a product name_id with its price list, the element type of the "standard_prices" array.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertProductPriceWire(
    [property: JsonPropertyName("name_id")] string NameId,
    [property: JsonPropertyName("prices")] IReadOnlyList<DigiCertPriceWire> Prices);
