using System.Net;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;

namespace DigiCert.Tests;

/// <summary>The rules an order is checked and sent by.</summary>
public sealed class OrderRuleTests
{
    private readonly FakeCertCentral _api = new();

    [Fact]
    public async Task AnOrderTheAlternativeIdFindsIsAlreadyDoneAndNothingIsPlaced()
    {
        _api.On($"GET order/alternate/{DigiCertOrderReference.AlternativeOrderId("service-1")}", HttpStatusCode.OK,
            """{"orders": [{"order_id": 7}]}""").Order(7, "issued", 70);

        var result = await _api.Provider().OrderAsync(TestData.Order(), CancellationToken.None);

        Assert.Equal((PanelOperationOutcome.AlreadyDone, "7"), (result.Outcome, result.Value!.ProvisioningRef));
        Assert.DoesNotContain(_api.Sent, sent => sent.Call.StartsWith("POST"));
    }

    public static TheoryData<string, CertificateOrderContext, PanelRefusalReason> Refusals() => new()
    {
        { "malformed product id", TestData.Order(productId: "SSL-DV"), PanelRefusalReason.NotFound },
        { "term of no whole year", TestData.Order(termMonths: 18), PanelRefusalReason.NotFound },
        { "private key for a CSR", TestData.Order(csr: "-----BEGIN PRIVATE KEY-----\nMIIE\n-----END PRIVATE KEY-----"),
            PanelRefusalReason.InvalidCsr },
        { "no usable contact name", TestData.Order(organization: Contact("Ann", "12345")), PanelRefusalReason.InvalidInput },
        { "no postal code", TestData.Order(organization: Contact("Ann Lee", " ")), PanelRefusalReason.InvalidInput },
    };

    [Theory]
    [MemberData(nameof(Refusals))]
    public async Task AnOrderThePluginCannotPlaceIsRefusedBeforeAnyPlacement(string _, CertificateOrderContext context,
        PanelRefusalReason reason)
    {
        var result = await _api.Provider().OrderAsync(context, CancellationToken.None);

        Assert.Equal((PanelOperationOutcome.Refused, reason), (result.Outcome, result.Reason));
        Assert.DoesNotContain(_api.Sent, sent => sent.Call.StartsWith("POST"));
    }

    [Fact]
    public async Task EmailValidationSendsOneApproverPerNameWithAnAddress()
    {
        _api.On("POST order/certificate/ssl_dv", HttpStatusCode.Created, """{"id": 42}""");
        var dcv = new CertificateDcv(CertificateDcvMethod.Email,
            new Dictionary<string, string> { ["example.com"] = " admin@example.com ", ["shop.example.com"] = "x@shop.test" });
        var context = TestData.Order(dcv: dcv) with { Sans = ["www.example.com", "shop.example.com"] };

        await _api.Provider().OrderAsync(context, CancellationToken.None);

        var emails = JsonNode.Parse(_api.BodyOf("POST order/certificate/ssl_dv")!)!["dcv_emails"]!.AsArray()
            .Select(entry => ((string)entry!["dns_name"]!, (string)entry["email"]!, (string)entry["email_domain"]!));
        Assert.Equal([("example.com", "admin@example.com", "example.com"), ("shop.example.com", "x@shop.test", "shop.test")],
            emails);
    }

    private static CertificateOrganizationContact Contact(string name, string postalCode) =>
        new("Example Ltd", "1 Main St", "Springfield", "IL", postalCode, "US", "+1 555 0100", name, "ann@example.com",
            "+1 555 0101");
}
