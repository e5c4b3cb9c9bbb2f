/*
 * Holds an order's validity as whole years under "years".
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos
{
    internal sealed record DigiCertOrderValidityWire(
        [property: JsonPropertyName("years")] int Years);
}
