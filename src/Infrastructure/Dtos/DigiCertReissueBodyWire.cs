/*
 * Serializes as certificate, dcv_method and skip_approval. ToString replaces every field with a
 * mask, so printing it shows none of their values.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

internal sealed record DigiCertReissueBodyWire(
    [property: JsonPropertyName("certificate")]   DigiCertCertificateBodyWire Certificate,
    [property: JsonPropertyName("dcv_method")]    string DcvMethod,
    [property: JsonPropertyName("skip_approval")] bool SkipApproval)
{
    public override string ToString() => "DigiCertReissueBodyWire { *** }";
}
