/*
 * Maps a JSON organization object, with its address, telephone and nested organization contact,
 * onto an immutable record through System.Text.Json property names.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertOrganizationWire(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("address")] string Address,
    [property: JsonPropertyName("city")] string City,
    [property: JsonPropertyName("state")] string State,
    [property: JsonPropertyName("zip")] string Zip,
    [property: JsonPropertyName("country")] string Country,
    [property: JsonPropertyName("telephone")] string Telephone,
    [property: JsonPropertyName("organization_contact")] DigiCertContactWire OrganizationContact)
{
    /// <summary>
    /// Replaces the record's default ToString, which would list every property value, so logging
    /// this object shows only a fixed masked string.
    /// </summary>
    public override string ToString() => "DigiCertOrganizationWire { *** }";
}
