/*
 * One price entry: an integer lifetime, a decimal cost that avoids floating-point rounding, and a
 * currency string.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertPriceWire(
    [property: JsonPropertyName("lifetime")] int Lifetime,
    [property: JsonPropertyName("cost")] decimal Cost,
    [property: JsonPropertyName("currency")] string Currency);
