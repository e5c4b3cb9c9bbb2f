using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos
{
    /// <summary>
    /// Top-level body for a certificate order request.
    /// Field names match DigiCert's snake_case wire contract exactly.
    /// </summary>
    internal sealed record DigiCertOrderBodyWire(
        [property: JsonPropertyName("certificate")] DigiCertCertificateBodyWire Certificate,
        [property: JsonPropertyName("order_validity")] DigiCertOrderValidityWire OrderValidity,
        [property: JsonPropertyName("dcv_method")] string DcvMethod,
        [property: JsonPropertyName("dcv_emails")]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<DigiCertDcvEmailWire>? DcvEmails,
        [property: JsonPropertyName("organization")]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DigiCertOrganizationWire? Organization,
        [property: JsonPropertyName("organization_contact")]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] DigiCertContactWire? OrganizationContact,
        [property: JsonPropertyName("alternative_order_id")] string AlternativeOrderId,
        [property: JsonPropertyName("payment_method")] string PaymentMethod,
        [property: JsonPropertyName("skip_approval")] bool SkipApproval,
        [property: JsonPropertyName("renewal_of_order_id")]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? RenewalOfOrderId)
    {
        // CSR contains newlines that would be visible in logs, so don't dump.
        public override string ToString() => "DigiCertOrderBodyWire { *** }";
    }
}
