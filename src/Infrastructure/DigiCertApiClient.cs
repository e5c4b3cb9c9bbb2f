using System.Net;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Certificates;
using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>The client of the DigiCert API. One verb each, the sender beneath it; the connection is held by the composition root.</summary>
internal sealed class DigiCertApiClient : IDigiCertApi
{
    private readonly DigiCertSender _sender;

    /// <summary>Builds the client holding the connection the composition root made and the limits it named; creates no connection of its own.</summary>
    /// <param name="http">The connection, the key and the origin under the bearer scheme.</param>
    /// <param name="endpoint">The account-specific origin the base address is built on.</param>
    /// <param name="time">The clock, held by the composition root.</param>
    /// <param name="logger">The trail of each exchange.</param>
    /// <param name="limits">The configured time- and size-limits; absent settings take the default.</param>
    public DigiCertApiClient(HttpClient http, DigiCertEndpoint endpoint, TimeProvider time, ILogger logger, DigiCertLimits? limits)
    {
        // All calls share this one sender, and the HttpClient passed in stays owned by the
        // composition root.
        _sender = new DigiCertSender(http, endpoint, logger, limits, time);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<IReadOnlyList<DigiCertProduct>>> ListProductsAsync(CancellationToken ct)
    {
        return Map(await _sender.SendAsync<DigiCertProductsWire>(DigiCertCall.Get(DigiCertWireWords.ListProducts, DigiCertPaths.Products), ct), DigiCertWireMapper.ToProducts);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertProductInfo>> GetProductAsync(string nameId, CancellationToken ct)
    {
        return Map(await _sender.SendAsync<DigiCertProductInfoWire>(DigiCertCall.Get(DigiCertWireWords.GetProduct, DigiCertPaths.Product(nameId)), ct), wire => DigiCertWireMapper.ToProductInfo(nameId, wire));
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<IReadOnlyList<DigiCertPrice>>> ListPricesAsync(CancellationToken ct)
    {
        return Map(await _sender.SendAsync<DigiCertPricingWire>(DigiCertCall.Get(DigiCertWireWords.ListPrices, DigiCertPaths.Pricing), ct), DigiCertWireMapper.ToPrices);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<IReadOnlyList<long>>> FindOrderIdsAsync(string alternativeOrderId, CancellationToken ct)
    {
        var answer = await _sender.SendAsync<DigiCertAlternateOrdersWire>(DigiCertCall.Get(DigiCertWireWords.FindOrders, DigiCertPaths.Alternate(alternativeOrderId)), ct);

        // DigiCert answers 404 when no order carries the reference; an answer, not a fault.
        if (answer.Failure is { Kind: DigiCertFailureKind.NotFound })
        {
            // Only NotFound becomes an empty list; every other failure still goes through Map as a
            // failure.
            return DigiCertResult<IReadOnlyList<long>>.Accept(Array.Empty<long>());
        }

        // A missing order list reads as empty. Ids of zero or below are dropped, duplicates are
        // removed and the rest are sorted ascending, so an answer of 7, 0, 3, 7 gives 3, 7.
        return Map(answer, wire => (IReadOnlyList<long>)(wire.Orders ?? Array.Empty<DigiCertAlternateOrderWire>())
            .Select(order => order.OrderId).Where(id => id > 0).Distinct().Order().ToList());
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertOrder>> GetOrderAsync(long orderId, CancellationToken ct)
    {
        return Map(await _sender.SendAsync<DigiCertOrderWire>(DigiCertCall.Get(DigiCertWireWords.GetOrder, DigiCertPaths.Order(orderId)), ct), DigiCertWireMapper.ToOrder);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertValidation>> GetValidationAsync(long orderId, CancellationToken ct)
    {
        return Map(await _sender.SendAsync<DigiCertValidationWire>(DigiCertCall.Get(DigiCertWireWords.GetValidation, DigiCertPaths.Order(orderId, DigiCertWireWords.Validation)), ct), DigiCertWireMapper.ToValidation);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<string>> GetRandomValueAsync(long orderId, CancellationToken ct)
    {
        var call = DigiCertCall.Put(DigiCertWireWords.GetRandomValue, DigiCertPaths.Order(orderId, DigiCertWireWords.RandomValue));
        var answer = await _sender.SendAsync<DigiCertRandomValueWire>(call, ct);

        // A 2xx answer that names no value is a fault.
        if (answer.Value is { } answered && string.IsNullOrWhiteSpace(answered.DcvRandomValue))
        {
            // A 2xx answer that does not fit throws DigiCertApiException, while a non-2xx answer
            // comes back as a failed result, so callers must handle both.
            throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, "the answer holds no random value");
        }

        // The fallback is never taken, because a present answer with a blank value has already
        // thrown above.
        return Map(answer, value => value.DcvRandomValue ?? string.Empty);
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertPlacedOrder>> PlaceOrderAsync(DigiCertNewOrder order, CancellationToken ct)
    {
        var call = DigiCertCall.Send(HttpMethod.Post, DigiCertWireWords.PlaceOrder, DigiCertPaths.NewOrder(order.ProductId), DigiCertWireMapper.ToBody(order));
        return Placed(call, await _sender.SendAsync<DigiCertPlacedOrderWire>(call, ct));
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertPlacedOrder>> ReissueAsync(DigiCertReissue reissue, CancellationToken ct)
    {
        var path = DigiCertPaths.Order(reissue.OrderId, DigiCertWireWords.Reissue);
        var call = DigiCertCall.Send(HttpMethod.Post, DigiCertWireWords.ReissueOrder, path, DigiCertWireMapper.ToBody(reissue));
        return Placed(call, await _sender.SendAsync<DigiCertPlacedOrderWire>(call, ct));
    }

    /// <inheritdoc />
    public async Task<DigiCertResult> CancelOrderAsync(long orderId, string? note, CancellationToken ct)
    {
        // The note may be null and is sent as given beside the canceled status.
        var body = new DigiCertStatusBodyWire(DigiCertWireWords.Canceled, note);
        var call = DigiCertCall.Send(HttpMethod.Put, DigiCertWireWords.CancelOrder, DigiCertPaths.Order(orderId, DigiCertWireWords.Status), body);
        var answer = await _sender.SendForReplyAsync(call, ct);
        // Any 2xx counts as done, and the reply body is never read.
        return answer.Failure is { } failure ? DigiCertResult.Fail(failure) : DigiCertResult.Accept();
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<DigiCertRevocation>> RevokeAsync(long certificateId, CancellationToken ct)
    {
        // Every revocation sends this same reason; the caller cannot choose it.
        var body = new DigiCertRevokeBodyWire(DigiCertWireWords.CessationOfOperation);
        var call = DigiCertCall.Send(HttpMethod.Put, DigiCertWireWords.RevokeCertificate, DigiCertPaths.Revoke(certificateId), body);
        var answer = await _sender.SendForReplyAsync(call, ct);

        // The 2xx answers only; a third answer is not one the reference describes, so it is a fault, never a guess.
        if (answer.Value is not { } reply)
        {
            // This failure is returned as it stands; the status check below runs only on a 2xx
            // reply.
            return DigiCertResult<DigiCertRevocation>.Fail(answer.Failure ?? throw new InvalidOperationException("A result without a value carries a failure."));
        }

        // Only 201 and 204 are accepted: 201 means the revocation was requested and 204 means it
        // is done. Any other 2xx, such as 200, throws instead of being returned as a failure.
        return reply.Status switch
        {
            HttpStatusCode.Created => DigiCertResult<DigiCertRevocation>.Accept(new DigiCertRevocation(DigiCertRevokeOutcome.Requested)),
            HttpStatusCode.NoContent => DigiCertResult<DigiCertRevocation>.Accept(new DigiCertRevocation(DigiCertRevokeOutcome.Revoked)),
            _ => throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, reply.Status, "the answer is not one the reference documents"),
        };
    }

    /// <inheritdoc />
    public async Task<DigiCertResult<IssuedCertificate>> DownloadAsync(long certificateId, CancellationToken ct)
    {
        // The reply is read as raw text, not JSON, because the bundle is parsed from it below.
        var call = DigiCertCall.GetText(DigiCertWireWords.DownloadCertificate, DigiCertPaths.Download(certificateId));
        var answer = await _sender.SendForReplyAsync(call, ct);

        if (answer.Value is not { } reply)
        {
            return DigiCertResult<IssuedCertificate>.Fail(answer.Failure ?? throw new InvalidOperationException("A result without a value carries a failure."));
        }

        // An answer that cannot be read as a certificate bundle is a fault, not an answer to guess at.
        return DigiCertResult<IssuedCertificate>.Accept(DigiCertPemBundle.TryRead(reply.Text)
            ?? throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, reply.Status, "the answer is not a certificate bundle without a key"));
    }

    /// <inheritdoc />
    public async Task<DigiCertResult> CheckAccessAsync(CancellationToken ct)
    {
        // The account probe of the reference.
        var answer = await _sender.SendForReplyAsync(DigiCertCall.Get(DigiCertWireWords.CheckAccess, DigiCertPaths.Me), ct);
        // Any 2xx grants access; a failed probe returns the sender's failure unchanged.
        return answer.Failure is { } failure ? DigiCertResult.Fail(failure) : DigiCertResult.Accept();
    }

    /// <summary>Carries a wire answer beside its plain value, the wire's own fault carried over unchanged.</summary>
    /// <typeparam name="TWire">The wire answer.</typeparam>
    /// <typeparam name="T">The plain value.</typeparam>
    /// <param name="answer">The wire answer.</param>
    /// <param name="map">The carrying.</param>
    /// <returns>The accepted value or the wire's own fault, unchanged.</returns>
    private static DigiCertResult<T> Map<TWire, T>(DigiCertResult<TWire> answer, Func<TWire, T> map)
        where TWire : class
        where T : class
    {
        // A result must hold either a value or a failure. One holding neither raises
        // InvalidOperationException rather than being passed on.
        return answer.Value is { } wire
            ? DigiCertResult<T>.Accept(map(wire))
            : DigiCertResult<T>.Fail(answer.Failure ?? throw new InvalidOperationException("A result without a value carries a failure."));
    }

    /// <summary>Reads what a placing or reissue names, made here so the two verbs share the named failure for the empty answer.</summary>
    /// <param name="call">The call made, so the named failure carries its scope.</param>
    /// <param name="answer">The wire answer.</param>
    /// <returns>The placed order or the wire's own fault, unchanged.</returns>
    private static DigiCertResult<DigiCertPlacedOrder> Placed(DigiCertCall call, DigiCertResult<DigiCertPlacedOrderWire> answer)
    {
        // The id check applies only to a present answer, so an id of 0 throws while a wire failure
        // passes through Map unchanged.
        return answer.Value is { } value && value.Id <= 0
            ? throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, "the answer names no order")
            : Map(answer, wire => new DigiCertPlacedOrder(wire.Id));
    }
}
