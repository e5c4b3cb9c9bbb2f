/*
 * Serializes to a JSON object with only the revocation_reason field.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertRevokeBodyWire(
    [property: JsonPropertyName("revocation_reason")] string RevocationReason);
