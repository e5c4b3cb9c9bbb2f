/*
 * Tests what the provider does before and around each HTTP call: which servers it will send the
 * key to, how CertCentral error codes and statuses become refusals or exceptions, and which
 * replies it rejects as unusable. Requests go through FakeCertCentral, which also serves as the
 * store. The timeout test alone builds the provider itself, so that it can hand in a fake clock.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.DigiCert.Application;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;

namespace DigiCert.Tests;

/// <summary>The server connection and the sender, through the provider.</summary>
public sealed class ConnectionTests
{
    private readonly FakeCertCentral _api = new();
    private readonly CancellationToken _ct = CancellationToken.None;

    /// <summary>
    /// Each server differs from FakeCertCentral.Server in one field only: no TLS, another host,
    /// another port, or a key with a space in place of the hyphen.
    /// </summary>
    public static TheoryData<PanelServerConnection> UnusableServers() => new()
    {
        FakeCertCentral.Server with { UseSsl = false },
        FakeCertCentral.Server with { Hostname = "api.example.com" },
        FakeCertCentral.Server with { Port = 8443 },
        FakeCertCentral.Server with { ApiToken = "test key" },
    };

    [Theory]
    [MemberData(nameof(UnusableServers))]
    public async Task AServerTheKeyMustNotGoToIsRefusedWithoutACall(PanelServerConnection server)
    {
        var provider = _api.Provider();

        // The same server gives a refusal with Unauthorized from the listing but Unreachable from
        // the connection test, and neither sends anything.
        var listed = await provider.ListProductsAsync(new CertificateCatalogContext(server), _ct);
        var tested = await provider.TestServerConnectionAsync(new PanelTestConnectionContext(server), _ct);

        Assert.Equal((PanelOperationOutcome.Refused, PanelRefusalReason.Unauthorized), (listed.Outcome, listed.Reason));
        Assert.Equal(PanelConnectionOutcome.Unreachable, tested.Outcome);
        Assert.Empty(_api.Sent);
    }

    [Fact]
    public async Task AFailureReplyWithACodeFailsTheConnectionTestAsAuthentication()
    {
        _api.On("GET user/me", HttpStatusCode.Unauthorized, FakeCertCentral.Error("invalid_api_key"));

        var result = await _api.Provider().TestServerConnectionAsync(new PanelTestConnectionContext(FakeCertCentral.Server), _ct);

        Assert.Equal(PanelConnectionOutcome.AuthenticationFailed, result.Outcome);
    }

    /// <summary>
    /// For 400, 404, 409 and 422 the code decides the reason, while a 403 is Forbidden whatever its
    /// code. A bare "not_found" on a 404 becomes the NotFound outcome, whereas "not_found|product"
    /// is a refusal with Unavailable.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, "csr_key_size_invalid", PanelOperationOutcome.Refused, PanelRefusalReason.BadRequest)]
    [InlineData(HttpStatusCode.UnprocessableEntity, "invalid_dns_method", PanelOperationOutcome.Refused, PanelRefusalReason.InvalidDcvMethod)]
    [InlineData(HttpStatusCode.NotFound, "not_found|product", PanelOperationOutcome.Refused, PanelRefusalReason.Unavailable)]
    [InlineData(HttpStatusCode.Conflict, "product_not_allowed", PanelOperationOutcome.Refused, PanelRefusalReason.Unavailable)]
    [InlineData(HttpStatusCode.BadRequest, "access_denied|missing_permission", PanelOperationOutcome.Refused, PanelRefusalReason.Forbidden)]
    [InlineData(HttpStatusCode.Forbidden, "anything", PanelOperationOutcome.Refused, PanelRefusalReason.Forbidden)]
    [InlineData(HttpStatusCode.BadRequest, "order_not_pending", PanelOperationOutcome.Refused, PanelRefusalReason.Unclassified)]
    [InlineData(HttpStatusCode.NotFound, "not_found", PanelOperationOutcome.NotFound, null)]
    public async Task AnErrorCodeBecomesItsRefusal(HttpStatusCode status, string code, PanelOperationOutcome outcome,
        PanelRefusalReason? reason)
    {
        _api.Order(7, "pending").On("PUT order/certificate/7/status", status, FakeCertCentral.Error(code));

        var result = await _api.Provider().CancelAsync(TestData.Action(), _ct);

        Assert.Equal((outcome, reason), (result.Outcome, result.Reason));
    }

    /// <summary>
    /// These statuses are thrown with their kind even though the body carries an error code. A 302
    /// counts as Unexpected.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, DigiCertApiFailureKind.RateLimited)]
    [InlineData(HttpStatusCode.ServiceUnavailable, DigiCertApiFailureKind.ServerError)]
    [InlineData(HttpStatusCode.Found, DigiCertApiFailureKind.Unexpected)]
    public async Task AnAnswerThatIsNoRefusalIsThrown(HttpStatusCode status, DigiCertApiFailureKind kind)
    {
        _api.On("GET product", status, FakeCertCentral.Error("busy"));

        Assert.Equal(kind, (await ListThrowsAsync(_api.Provider())).Kind);
    }

    /// <summary>
    /// The first reply names another host as its request, and the fake keeps that request because
    /// it fills RequestMessage only when it is empty. The second body is 4,194,305 spaces, one past
    /// 4 MiB. The third gives products as a string where the provider expects a list.
    /// </summary>
    public static TheoryData<string, Func<HttpRequestMessage, HttpResponseMessage>> Unusable() => new()
    {
        { "foreign host", request => new HttpResponseMessage(HttpStatusCode.OK)
            { RequestMessage = new HttpRequestMessage(HttpMethod.Get, "https://www.example.com/services/v2/product") } },
        { "body past the limit", _ => FakeCertCentral.Answer(HttpStatusCode.OK, new string(' ', 4 * 1024 * 1024 + 1)) },
        { "wrong JSON shape", _ => FakeCertCentral.Answer(HttpStatusCode.OK, """{"products": "none"}""") },
    };

    [Theory]
    [MemberData(nameof(Unusable))]
    public async Task AnAnswerThePluginCannotUseIsUnexpected(string _, Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        _api.On("GET product", (request, _) => Task.FromResult(answer(request)));

        Assert.Equal(DigiCertApiFailureKind.Unexpected, (await ListThrowsAsync(_api.Provider())).Kind);
    }

    [Fact]
    public async Task NoAnswerWithinTheDeadlineTimesOut()
    {
        var time = new FakeTimeProvider();
        // The route completes this source once the request arrives, so the clock moves only after
        // the provider has started waiting.
        var waiting = new TaskCompletionSource();
        _api.On("GET product", async (_, ct) =>
        {
            waiting.SetResult();
            // This waits until the provider cancels the request, then throws, so the line after it
            // never runs.
            await Task.Delay(Timeout.Infinite, ct);
            throw new InvalidOperationException("unreachable");
        });
        var provider = new DigiCertProvisioningProvider(new ConfigurationBuilder().Build(),
            NullLogger<DigiCertProvisioningProvider>.Instance, _api, _api, time);

        var listing = ListThrowsAsync(provider);
        await waiting.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Thirty-one seconds of fake time pass at once, and the test expects that to go past the
        // provider's deadline.
        time.Advance(TimeSpan.FromSeconds(31));

        Assert.Equal(DigiCertApiFailureKind.TimedOut, (await listing).Kind);
    }

    private Task<DigiCertApiException> ListThrowsAsync(DigiCertProvisioningProvider provider) =>
        Assert.ThrowsAsync<DigiCertApiException>(() =>
            provider.ListProductsAsync(new CertificateCatalogContext(FakeCertCentral.Server), _ct));
}
