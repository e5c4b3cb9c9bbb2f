/*
 * Maps status and note. Both are nullable, so either may be missing or null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertStatusBodyWire(
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("note")]   string? Note);
