/*
 * The JSON shape of one product entry, mapping group_name, name_id and name onto its properties.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertProductWire(
    [property: JsonPropertyName("group_name")]string GroupName,
    [property: JsonPropertyName("name_id")]    string NameId,
    [property: JsonPropertyName("name")]       string Name);
