/*
 * Holds the dcv_random_value string read from a JSON body.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertRandomValueWire(
    [property: JsonPropertyName("dcv_random_value")] string DcvRandomValue);
