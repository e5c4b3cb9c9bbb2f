/*
 * Describes one product: its name_id key, display name, validation type and allowed validity
 * years.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertProductInfoWire(
    [property: JsonPropertyName("name_id")] string NameId,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("validation_type")] string ValidationType,
    [property: JsonPropertyName("allowed_order_validity_years")] IReadOnlyList<int> AllowedOrderValidityYears,
    [property: JsonPropertyName("additional_dns_names_allowed")] bool? AdditionalDnsNamesAllowed,
    [property: JsonPropertyName("allowed_wildcards")] bool? AllowedWildcards);
