/*
 * Immutable records that System.Text.Json binds to snake_case JSON keys through JsonPropertyName:
 * an error list and a name-validation entry with status, method, DNS names and base domain.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos
{
    internal sealed record DigiCertErrorsWire(
        [property: JsonPropertyName("errors")] IReadOnlyList<DigiCertErrorWire> Errors);

    /// <summary>
    /// Only the "code" key is bound, so any other keys in an error object are ignored by default.
    /// </summary>
    internal sealed record DigiCertErrorWire(
        [property: JsonPropertyName("code")] string Code);

    internal sealed record DigiCertNameValidationWire(
        [property: JsonPropertyName("status")] string Status,
        [property: JsonPropertyName("method")] string Method,
        [property: JsonPropertyName("dns_names")] IReadOnlyList<string> DnsNames,
        [property: JsonPropertyName("base_domain")] string BaseDomain);
}
