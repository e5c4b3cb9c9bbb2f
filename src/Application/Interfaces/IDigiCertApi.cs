using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Hostpanel.Sdk.Plugins.Certificates;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;

/// <summary>
/// The plugin's call onto the one DigiCert partner account in question. It speaks in plugin terms:
/// every call presents the account, carries no credential, and every answer carries its result or
/// the failure it stopped on, so one request never fails a later one.
/// </summary>
public interface IDigiCertApi
{
    /// <summary>The products the partner account may order.</summary>
    Task<DigiCertResult<IReadOnlyList<DigiCertProduct>>> ListProductsAsync(CancellationToken ct);

    /// <summary>One product's options.</summary>
    Task<DigiCertResult<DigiCertProductInfo>> GetProductAsync(string nameId, CancellationToken ct);

    /// <summary>The account's price list.</summary>
    Task<DigiCertResult<IReadOnlyList<DigiCertPrice>>> ListPricesAsync(CancellationToken ct);

    /// <summary>The order numbers an order is known under by the reference the plugin generated at placement, oldest first;
    /// an empty list when none is.</summary>
    Task<DigiCertResult<IReadOnlyList<long>>> FindOrderIdsAsync(string alternativeOrderId, CancellationToken ct);

    /// <summary>One order, without its containers.</summary>
    Task<DigiCertResult<DigiCertOrder>> GetOrderAsync(long orderId, CancellationToken ct);

    /// <summary>Where the order's validation stands.</summary>
    Task<DigiCertResult<DigiCertValidation>> GetValidationAsync(long orderId, CancellationToken ct);

    /// <summary>The random value an order's DCV records carry, when the order has one to give.</summary>
    Task<DigiCertResult<string?>> GetRandomValueAsync(long orderId, CancellationToken ct);

    /// <summary>Places an order, under the service's own number.</summary>
    Task<DigiCertResult<DigiCertPlacedOrder>> PlaceOrderAsync(DigiCertNewOrder order, CancellationToken ct);

    /// <summary>Re-issues an order, under the service's own number.</summary>
    Task<DigiCertResult<DigiCertPlacedOrder>> ReissueAsync(DigiCertReissue reissue, CancellationToken ct);

    /// <summary>Cancels an order that has not been issued.</summary>
    Task<DigiCertResult> CancelOrderAsync(long orderId, string? note, CancellationToken ct);

    /// <summary>Revokes an issued certificate; the partner account issues a request for it.</summary>
    Task<DigiCertResult<DigiCertRevocation>> RevokeAsync(long certificateId, CancellationToken ct);

    /// <summary>The issued certificate in PEM, under the account's type of key.</summary>
    Task<DigiCertResult<IssuedCertificate>> DownloadAsync(long certificateId, CancellationToken ct);

    /// <summary>Checks the configured partner account is reachable.</summary>
    Task<DigiCertResult> CheckAccessAsync(CancellationToken ct);
}
