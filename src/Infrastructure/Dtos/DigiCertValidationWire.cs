/*
 * Maps order_dcv_method and the dns_name_validations list. Each is nullable, so a body without
 * them gives null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertValidationWire(
    [property: JsonPropertyName("order_dcv_method")]      string? OrderDcvMethod,
    [property: JsonPropertyName("dns_name_validations")]
    IReadOnlyList<DigiCertNameValidationWire>? DnsNameValidations);
