/*
 * Binds the top-level "products" array of a JSON response into a read-only list.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertProductsWire(
    [property: JsonPropertyName("products")] IReadOnlyList<DigiCertProductWire> Products);
