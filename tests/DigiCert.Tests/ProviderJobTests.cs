using System.Net;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;

namespace DigiCert.Tests;

/// <summary>One test a job, through the provider as the panel calls it.</summary>
public sealed class ProviderJobTests
{
    private readonly FakeCertCentral _api = new();
    private readonly CancellationToken _ct = CancellationToken.None;

    [Fact]
    public async Task ListsTlsProductsWithTermsAndTheCostOfTheFirstTerm()
    {
        _api.On("GET product", HttpStatusCode.OK, """
                {"products": [{"name_id": "ssl_dv", "name": "DV", "group_name": "dv_ssl_certificate"},
                              {"name_id": "code_ov", "name": "Code", "group_name": "code_signing_certificate"}]}
                """)
            .On("GET product/ssl_dv", HttpStatusCode.OK, """
                {"name_id": "ssl_dv", "name": "Basic DV", "validation_type": "DV",
                 "allowed_order_validity_years": [2, 1], "additional_dns_names_allowed": false, "allowed_wildcards": false}
                """)
            .On("GET product/pricing", HttpStatusCode.OK, """
                {"standard_prices": [{"name_id": "ssl_dv", "prices": [{"lifetime": 2, "cost": 90, "currency": "usd"},
                                                                     {"lifetime": 1, "cost": 49.5, "currency": "usd"}]}]}
                """);

        var result = await _api.Provider().ListProductsAsync(new CertificateCatalogContext(FakeCertCentral.Server), _ct);

        var product = Assert.Single(result.Value!);
        Assert.Equal(("ssl_dv", "Basic DV", CertificateValidationLevel.Dv, CertificateCoverage.Single),
            (product.Ref, product.Name, product.ValidationLevel, product.Coverage));
        Assert.Equal([12, 24], product.Terms);
        Assert.Equal((49.5m, "USD"), (product.Cost, product.Currency));
        Assert.DoesNotContain(_api.Sent, sent => sent.Call == "GET product/code_ov");
    }

    [Fact]
    public async Task OrderSendsTheProductTermFlatCsrMethodAndAlternativeId()
    {
        _api.On("POST order/certificate/ssl_dv", HttpStatusCode.Created, """{"id": 42}""");

        var result = await _api.Provider().OrderAsync(TestData.Order(termMonths: 24), _ct);

        Assert.Equal((PanelOperationOutcome.Done, "42", CertificateStatus.Pending),
            (result.Outcome, result.Value!.ProvisioningRef, result.Value.Status));
        var body = JsonNode.Parse(_api.BodyOf("POST order/certificate/ssl_dv")!)!;
        Assert.Equal(2, (int)body["order_validity"]!["years"]!);
        Assert.Equal(TestData.Csr.ReplaceLineEndings(""), (string)body["certificate"]!["csr"]!);
        Assert.Equal("dns-txt-token", (string)body["dcv_method"]!);
        Assert.Equal(DigiCertOrderReference.AlternativeOrderId("service-1"), (string)body["alternative_order_id"]!);
        Assert.Null(body["renewal_of_order_id"]);
    }

    [Fact]
    public async Task FindReadsTheOrderTheAlternativeIdNames()
    {
        _api.On($"GET order/alternate/{DigiCertOrderReference.AlternativeOrderId("service-1")}", HttpStatusCode.OK,
                """{"orders": [{"order_id": 9}, {"order_id": 7}]}""")
            .Order(7, "issued", 70);

        var result = await _api.Provider().FindOrderAsync(new CertificateFindContext(FakeCertCentral.Server, "service-1"), _ct);

        Assert.Equal(("7", CertificateStatus.Issued), (result.Value!.ProvisioningRef, result.Value.Status));
    }

    [Fact]
    public async Task StatusOfAPendingOrderGivesStepsWithTheirDcvRecords()
    {
        _api.Order(7, "pending")
            .On("GET order/certificate/7/validation", HttpStatusCode.OK, """
                {"order_dcv_method": "dns-cname-token", "dns_name_validations": [
                  {"status": "pending", "method": null, "dns_names": ["*.example.com"], "base_domain": "example.com"},
                  {"status": "approved", "method": "http-token", "dns_names": ["shop.example.org"], "base_domain": "example.org"}]}
                """)
            .On("PUT order/certificate/7/dcv-random-value", HttpStatusCode.OK, """{"dcv_random_value": "rv42"}""");

        var result = await _api.Provider().GetStatusAsync(TestData.Account(), _ct);

        var steps = result.Value!.Steps;
        Assert.Equal(2, steps.Count);
        Assert.Equal(("*.example.com", CertificateDcvMethod.DnsCnameToken, CertificateValidationStepStatus.Pending),
            (steps[0].DnsName, steps[0].Method, steps[0].Status));
        Assert.Equal(("_dnsauth.example.com", "rv42.dcv.digicert.com"), (steps[0].CnameHost, steps[0].CnameTarget));
        Assert.Equal((CertificateValidationStepStatus.Approved, null), (steps[1].Status, steps[1].HttpUrl));
    }

    [Fact]
    public async Task DownloadSplitsTheLeafFromItsChain()
    {
        using var root = TestData.Certificate("CN=Test Root");
        using var leaf = TestData.Certificate("CN=example.com", root);
        _api.Order(7, "issued", 70).On("GET certificate/70/download/format/pem_noroot", HttpStatusCode.OK,
            root.ExportCertificatePem() + "\n" + leaf.ExportCertificatePem());

        var result = await _api.Provider().DownloadAsync(TestData.Account(), _ct);

        Assert.Equal(leaf.ExportCertificatePem(), result.Value!.CertificatePem);
        Assert.Equal(root.ExportCertificatePem(), result.Value.ChainPem);
        Assert.Equal(leaf.SerialNumber, result.Value.SerialNumber);
    }

    [Fact]
    public async Task ReissueSendsTheNewCsrAndAwaitsTheReissue()
    {
        _api.Order(7, "issued", 70).On("POST order/certificate/7/reissue", HttpStatusCode.Created, """{"id": 7}""");
        var context = new CertificateReissueContext(FakeCertCentral.Server, new PanelService("7"), TestData.Csr,
            "example.com", [], new CertificateDcv(CertificateDcvMethod.HttpToken));

        var result = await _api.Provider().ReissueAsync(context, _ct);

        Assert.Equal(("7", CertificateStatus.AwaitingReissue), (result.Value!.ProvisioningRef, result.Value.Status));
        var body = JsonNode.Parse(_api.BodyOf("POST order/certificate/7/reissue")!)!;
        Assert.Equal(("http-token", "example.com"), ((string)body["dcv_method"]!, (string)body["certificate"]!["common_name"]!));
    }

    [Fact]
    public async Task RenewalNamesTheOrderItRenews()
    {
        _api.On("POST order/certificate/ssl_dv", HttpStatusCode.Created, """{"id": 8}""");

        var result = await _api.Provider().RenewAsync(new CertificateRenewContext(TestData.Order(), "7"), _ct);

        Assert.Equal("8", result.Value!.ProvisioningRef);
        Assert.Equal(7, (long)JsonNode.Parse(_api.BodyOf("POST order/certificate/ssl_dv")!)!["renewal_of_order_id"]!);
    }

    [Fact]
    public async Task CancelCancelsAnOrderInFlight()
    {
        _api.Order(7, "pending").On("PUT order/certificate/7/status", HttpStatusCode.NoContent);

        var result = await _api.Provider().CancelAsync(TestData.Action(), _ct);

        Assert.Equal(PanelOperationOutcome.Done, result.Outcome);
        Assert.Equal("canceled", (string)JsonNode.Parse(_api.BodyOf("PUT order/certificate/7/status")!)!["status"]!);
    }

    [Theory]
    [InlineData(HttpStatusCode.Created, PanelOperationOutcome.Pending)]
    [InlineData(HttpStatusCode.NoContent, PanelOperationOutcome.Done)]
    public async Task RevokeFilesTheRequestAndKeepsTheMark(HttpStatusCode answer, PanelOperationOutcome outcome)
    {
        _api.Order(7, "issued", 70).On("PUT certificate/70/revoke", answer);

        var result = await _api.Provider().RevokeAsync(TestData.Action(), _ct);

        Assert.Equal(outcome, result.Outcome);
        Assert.Contains("revoke-requested:7", _api.Marks.Keys);
    }

    [Fact]
    public async Task ConnectionTestPassesWhenTheAccountAnswers()
    {
        _api.On("GET user/me", HttpStatusCode.OK, """{"id": 1}""");

        var result = await _api.Provider().TestServerConnectionAsync(new PanelTestConnectionContext(FakeCertCentral.Server), _ct);

        Assert.Equal(PanelConnectionOutcome.Connected, result.Outcome);
        Assert.Equal("GET user/me", Assert.Single(_api.Sent).Call);
    }
}
