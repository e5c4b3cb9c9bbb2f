/*
 * Drives the provider's status, download, cancel and revoke against FakeCertCentral. Each test
 * scripts the order CertCentral would report, then checks the outcome and refusal reason together
 * with the requests the fake recorded and the marks left in the store the provider was handed.
 * Because the fake is a new instance per test, Sent and Marks start empty each time.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;

namespace DigiCert.Tests;

/// <summary>The branches the status, download, cancel and revoke decide on.</summary>
public sealed class ActionRuleTests
{
    private readonly FakeCertCentral _api = new();
    private readonly CancellationToken _ct = CancellationToken.None;

    [Fact]
    public async Task AReferenceThatNamesNoOrderIsNotFoundWithoutACall()
    {
        // "abc", "0", "-7" and the empty reference all give NotFound, and none of them reaches the
        // fake.
        var provider = _api.Provider();

        Assert.Equal(PanelOperationOutcome.NotFound, (await provider.GetStatusAsync(TestData.Account("abc"), _ct)).Outcome);
        Assert.Equal(PanelOperationOutcome.NotFound, (await provider.DownloadAsync(TestData.Account("0"), _ct)).Outcome);
        Assert.Equal(PanelOperationOutcome.NotFound, (await provider.CancelAsync(TestData.Action("-7"), _ct)).Outcome);
        Assert.Equal(PanelOperationOutcome.NotFound, (await provider.RevokeAsync(TestData.Action(""), _ct)).Outcome);
        Assert.Empty(_api.Sent);
    }

    [Theory]
    [InlineData("canceled", PanelOperationOutcome.AlreadyDone, null)]
    [InlineData("issued", PanelOperationOutcome.Refused, PanelRefusalReason.InvalidState)]
    public async Task CancelOfAnOrderNoLongerInFlightMakesNoCall(string status, PanelOperationOutcome outcome,
        PanelRefusalReason? reason)
    {
        // Order scripts GET order/certificate/7. An order already canceled counts as AlreadyDone
        // and an issued one as Refused with InvalidState, and in both cases that lookup is the
        // only request sent.
        _api.Order(7, status, 70);

        var result = await _api.Provider().CancelAsync(TestData.Action(), _ct);

        Assert.Equal((outcome, reason), (result.Outcome, result.Reason));
        Assert.Equal(["GET order/certificate/7"], _api.Sent.Select(sent => sent.Call));
    }

    [Fact]
    public async Task RevokeWithTheMarkSetIsPendingWithoutACall()
    {
        // The store entry "revoke-requested:7" stands for a revocation filed earlier. The provider
        // reports Pending instead of filing the revocation a second time.
        _api.Order(7, "issued", 70).Marks["revoke-requested:7"] = "1";

        var result = await _api.Provider().RevokeAsync(TestData.Action(), _ct);

        Assert.Equal(PanelOperationOutcome.Pending, result.Outcome);
        Assert.DoesNotContain(_api.Sent, sent => sent.Call == "PUT certificate/70/revoke");
    }

    [Fact]
    public async Task ARefusedRevokeClearsTheMark()
    {
        // A refusal with a code the provider does not map gives Unclassified, and the mark is gone
        // afterwards.
        _api.Order(7, "issued", 70).On("PUT certificate/70/revoke", HttpStatusCode.BadRequest, FakeCertCentral.Error("revoke_refused"));

        var result = await _api.Provider().RevokeAsync(TestData.Action(), _ct);

        Assert.Equal((PanelOperationOutcome.Refused, PanelRefusalReason.Unclassified), (result.Outcome, result.Reason));
        Assert.Empty(_api.Marks);
    }

    [Fact]
    public async Task ARevokeThatThrowsClearsTheMark()
    {
        // A 500 is thrown as DigiCertApiException rather than turned into a refusal, and even then
        // no mark stays behind.
        _api.Order(7, "issued", 70).On("PUT certificate/70/revoke", HttpStatusCode.InternalServerError);

        await Assert.ThrowsAsync<DigiCertApiException>(() => _api.Provider().RevokeAsync(TestData.Action(), _ct));

        Assert.Empty(_api.Marks);
    }

    [Fact]
    public async Task DownloadOfAnOrderNotIssuedIsNotReady()
    {
        _api.Order(7, "pending");

        var result = await _api.Provider().DownloadAsync(TestData.Account(), _ct);

        Assert.Equal((PanelOperationOutcome.Refused, PanelRefusalReason.NotReady), (result.Outcome, result.Reason));
        // Only the order lookup is sent: a pending order gets no download request.
        Assert.Single(_api.Sent);
    }
}
