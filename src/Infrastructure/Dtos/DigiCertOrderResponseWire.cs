/*
 * Records binding an order's JSON: numeric id, status text and nested certificate.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos
{
    internal sealed record DigiCertOrderWire(
        [property: JsonPropertyName("id")] long Id,
        [property: JsonPropertyName("status")] string Status,
        [property: JsonPropertyName("certificate")] DigiCertOrderCertificateWire Certificate);

    /// <summary>
    /// A nullable Id lets a certificate without an id bind as null.
    /// </summary>
    internal sealed record DigiCertOrderCertificateWire(
        [property: JsonPropertyName("id")] long? Id);
}
