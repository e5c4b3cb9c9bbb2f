/*
 * Binds a JSON object's "id" field to a 64-bit integer record.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertPlacedOrderWire(
    [property: JsonPropertyName("id")] long Id);
