using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Storage;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>
/// Places and manages DigiCert certificate orders for Hostpanel. It delegates the catalogue, the
/// order lifecycle and the issued certificate to per-operation collaborators and only opens a
/// partner account and routes panel requests here.
/// </summary>
public sealed class DigiCertProvisioningProvider : ProvisioningProviderBase, IProvisioningCertificatePlugin
{
    /// <summary>The plugin id this provider registers under.</summary>
    public const string PluginId = "digicert";

    private readonly IPanelTransport _transport;
    private readonly TimeProvider _time;

    private readonly DigiCertCatalogOperations _catalog;
    private readonly DigiCertOrderOperations _orders;
    private readonly DigiCertCertificateOperations _certificates;

    /// <summary>Registers the provider under <see cref="PluginId"/> with the calling plugin's services.</summary>
    /// <param name="configuration">Host configuration.</param>
    /// <param name="logger">Logger for operational diagnostics.</param>
    /// <param name="transport">The panel transport from which this plugin's HTTP client is taken.</param>
    /// <param name="store">The panel store that carries the plugin's marks across requests.</param>
    public DigiCertProvisioningProvider(IConfiguration configuration, ILogger<DigiCertProvisioningProvider> logger,
        IPanelTransport transport, IPluginStore store)
        : this(configuration, logger, transport, store, TimeProvider.System) { }

    /// <summary>Registers the provider with an explicit clock, so the call timeout is testable.</summary>
    /// <param name="configuration">Host configuration.</param>
    /// <param name="logger">Logger for operational diagnostics.</param>
    /// <param name="transport">The panel transport from which this plugin's HTTP client is taken.</param>
    /// <param name="store">The panel store that carries the plugin's marks across requests.</param>
    /// <param name="time">The clock the call timeout is measured against.</param>
    internal DigiCertProvisioningProvider(IConfiguration configuration, ILogger<DigiCertProvisioningProvider> logger,
        IPanelTransport transport, IPluginStore store, TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        _transport = transport;
        // The clock is handed to every API client this provider creates, so tests can drive the
        // call timeout without waiting on real time.
        _time = time;

        // One reader is shared by the order and the certificate operations, so both turn a
        // DigiCert order into panel state the same way.
        var reader = new DigiCertStateReader(logger);
        _catalog = new DigiCertCatalogOperations(logger);
        _orders = new DigiCertOrderOperations(logger, reader);
        // Only the certificate operations get the mark store. It wraps the panel store, so
        // revocation requests recorded here outlive the request that made them.
        _certificates = new DigiCertCertificateOperations(logger, reader, new DigiCertMarkStore(store));
    }

    /// <inheritdoc />
    public Task<ValueResult<IReadOnlyList<CertificateProduct>, PanelRefusalReason>> ListProductsAsync(
        CertificateCatalogContext context, CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<IReadOnlyList<CertificateProduct>>(), api => _catalog.ListAsync(api, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(CertificateOrderContext context,
        CancellationToken ct)
    {
        // A null previous order id marks a fresh order. RenewAsync goes down this same path with
        // the id it parsed.
        return OnAccountAsync(context.Server, Denied<CertificateOrderState>(),
            api => _orders.OrderAsync(api, context, renewalOfOrderId: null, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindOrderAsync(CertificateFindContext context,
        CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<CertificateOrderState>(), api => _orders.FindAsync(api, context, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> GetStatusAsync(PanelAccountContext context,
        CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<CertificateOrderState>(),
            api => _certificates.StatusAsync(api, context.Service, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(PanelAccountContext context,
        CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<IssuedCertificate>(),
            api => _certificates.DownloadAsync(api, context.Service, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(CertificateReissueContext context,
        CancellationToken ct)
    {
        return OnAccountAsync(context.Server, Denied<CertificateOrderState>(),
            api => _orders.ReissueAsync(api, context, ct));
    }

    /// <inheritdoc />
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> RenewAsync(CertificateRenewContext context,
        CancellationToken ct)
    {
        // A renewal needs the order it replaces. A reference that does not parse as a DigiCert
        // order id is answered as not found, before any account is opened or any call is made.
        var previous = DigiCertOrderReference.TryParseOrderId(context.PreviousProvisioningRef);
        return previous is null
            ? Task.FromResult(ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound())
            : OnAccountAsync(context.Order.Server, Denied<CertificateOrderState>(),
                api => _orders.OrderAsync(api, context.Order, previous, ct));
    }

    /// <inheritdoc />
    public Task<PanelActionResult> CancelAsync(CertificateActionContext context, CancellationToken ct) =>
        OnAccountAsync(context.Server, DeniedAction(), api => _certificates.CancelAsync(api, context, ct));

    /// <inheritdoc />
    public Task<PanelActionResult> RevokeAsync(CertificateActionContext context, CancellationToken ct) =>
        OnAccountAsync(context.Server, DeniedAction(), api => _certificates.RevokeAsync(api, context, ct));

    /// <inheritdoc />
    public Task<PanelConnectionTestResult> TestServerConnectionAsync(PanelTestConnectionContext context, CancellationToken ct)
    {
        // Unlike the other operations, a server without a usable endpoint fails the test as
        // unreachable rather than being refused as unauthorised.
        return OnAccountAsync(context.Server, PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable),
            api => _catalog.TestConnectionAsync(api, ct));
    }

    /// <summary>
    /// This is the answer when the server yields no usable endpoint: the request is refused as
    /// unauthorised, not failed.
    /// </summary>
    private static PanelActionResult DeniedAction() => PanelActionResult.Refused(PanelRefusalReason.Unauthorized);

    private static ValueResult<T, PanelRefusalReason> Denied<T>() where T : class =>
        ValueResult<T, PanelRefusalReason>.Refused(PanelRefusalReason.Unauthorized);

    /// <summary>Opens the partner account for the request and runs <paramref name="run"/> against it; otherwise returns <paramref name="unusable"/>.</summary>
    private Task<TResult> OnAccountAsync<TResult>(PanelServerConnection? server, TResult unusable,
        Func<IDigiCertApi, Task<TResult>> run)
    {
        // A server that yields no endpoint returns the caller's unusable value and makes no HTTP
        // call. Otherwise every request builds its own API client over a client taken fresh from
        // the transport, with the default limits.
        var endpoint = DigiCertEndpoint.TryCreate(server);
        return endpoint is null
            ? Task.FromResult(unusable)
            : run(new DigiCertApiClient(_transport.CreateClient(), endpoint, _time, Logger, DigiCertLimits.Default));
    }
}
