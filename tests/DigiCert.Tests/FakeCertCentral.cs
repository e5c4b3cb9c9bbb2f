/*
 * Plays CertCentral inside a test, in one object that is the HTTP handler, the panel transport and
 * the plug-in store, so the provider is handed it twice. Tests script answers by "METHOD path"
 * with On or Order, then read Sent and Marks. SendAsync records every request before it answers. A
 * request with no route gets the same 404 "not_found" reply CertCentral gives for an unknown
 * resource. TestData builds the contexts and certificates the tests pass in.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.DigiCert.Application;

namespace DigiCert.Tests;

/// <summary>Stands for CertCentral inside a test: answers by method and path, and records what it was sent.</summary>
internal sealed class FakeCertCentral : HttpMessageHandler, IPanelTransport, IPluginStore
{
    private const string Root = "/services/v2/";

    /// <summary>
    /// Routes are keyed by the call string, and scripting the same call again replaces the earlier
    /// answer.
    /// </summary>
    private readonly Dictionary<string, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>>> _routes = [];

    /// <summary>
    /// The connection tests treat this host, port, TLS flag and key as the only server the provider
    /// may send to.
    /// </summary>
    public static readonly PanelServerConnection Server = new("www.digicert.com", 443, true, "test-key");

    /// <summary>Every request as "METHOD path", with its body.</summary>
    public List<(string Call, string? Body)> Sent { get; } = [];

    /// <summary>The panel store the provider was handed.</summary>
    public Dictionary<string, string> Marks { get; } = [];

    /// <summary>
    /// This uses the four-argument constructor: empty configuration, no logging, and this one
    /// object as both transport and store.
    /// </summary>
    public DigiCertProvisioningProvider Provider() =>
        new(new ConfigurationBuilder().Build(), NullLogger<DigiCertProvisioningProvider>.Instance, this, this);

    public FakeCertCentral On(string call, HttpStatusCode status, string body = "") =>
        On(call, (_, _) => Task.FromResult(Answer(status, body)));

    /// <summary>
    /// It returns itself, so a test can chain an order with another route, as in
    /// Order(...).On(...).
    /// </summary>
    public FakeCertCentral On(string call, Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer)
    {
        _routes[call] = answer;
        return this;
    }

    /// <summary>An order as CertCentral answers it.</summary>
    public FakeCertCentral Order(long id, string status, long? certificateId = null) =>
        On($"GET order/certificate/{id}", HttpStatusCode.OK,
            $$$"""{"id": {{{id}}}, "status": "{{{status}}}", "certificate": {"id": {{{certificateId?.ToString() ?? "null"}}}}}""");

    public static HttpResponseMessage Answer(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    public static string Error(string code) => $$"""{"errors": [{"code": "{{code}}", "message": "refused"}]}""";

    /// <summary>
    /// Single throws unless the call was sent exactly once.
    /// </summary>
    public string? BodyOf(string call) => Sent.Single(sent => sent.Call == call).Body;

    /// <summary>
    /// disposeHandler is false, so disposing the client leaves the fake and its recorded requests
    /// intact.
    /// </summary>
    public HttpClient CreateClient() => new(this, disposeHandler: false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var call = request.Method + " " + request.RequestUri!.AbsolutePath[Root.Length..];
        // The body is read and recorded before routing, so unscripted calls appear in Sent too.
        Sent.Add((call, request.Content is null ? null : await request.Content.ReadAsStringAsync(ct)));
        // Whatever has no route is an unknown resource, as CertCentral answers it.
        var response = _routes.TryGetValue(call, out var answer)
            ? await answer(request, ct)
            : Answer(HttpStatusCode.NotFound, Error("not_found"));
        // An answer that already names its own request, as in the foreign-host test, keeps it.
        response.RequestMessage ??= request;
        return response;
    }

    /// <summary>
    /// The store interface works directly on Marks, so tests can set marks before a call and
    /// inspect them after it.
    /// </summary>
    Task<string?> IPluginStore.GetAsync(string key, CancellationToken ct) => Task.FromResult(Marks.GetValueOrDefault(key));

    Task IPluginStore.SetAsync(string key, string value, CancellationToken ct) => Task.FromResult(Marks[key] = value);

    Task IPluginStore.RemoveAsync(string key, CancellationToken ct) => Task.FromResult(Marks.Remove(key));
}

/// <summary>Requests and certificates made in the test.</summary>
internal static class TestData
{
    /// <summary>
    /// Every test uses this one CSR for "CN=example.com" unless it passes its own.
    /// </summary>
    public static readonly string Csr =
        new CertificateRequest("CN=example.com", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSigningRequestPem();

    public static CertificateOrderContext Order(string productId = "ssl_dv", int termMonths = 12, string? csr = null,
        CertificateDcv? dcv = null, CertificateOrganizationContact? organization = null) =>
        new(FakeCertCentral.Server, "service-1", productId, termMonths, csr ?? Csr, "example.com", ["www.example.com"],
            dcv ?? new CertificateDcv(CertificateDcvMethod.DnsTxtToken), organization);

    public static PanelAccountContext Account(string reference = "7") => new(FakeCertCentral.Server, new PanelService(reference));

    public static CertificateActionContext Action(string reference = "7") => new(FakeCertCentral.Server, new PanelService(reference));

    /// <summary>A certificate: an authority when no issuer is given, else a leaf signed by it.</summary>
    public static X509Certificate2 Certificate(string subject, X509Certificate2? issuer = null)
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256);
        // The CA flag is set only for an authority, so a leaf made here cannot sign further
        // certificates.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(issuer is null, false, 0, true));
        var (from, to) = (DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        return issuer is null
            ? request.CreateSelfSigned(from, to)
            : request.Create(issuer, from, to, [1, 2, 3]);
    }
}
