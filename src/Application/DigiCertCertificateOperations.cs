using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>
/// The SSL operations that are not the order's placement: the extended
/// states, the certificate, and cancellation. Each works from the service
/// — its provisioning reference is the CertCentral order id.
/// </summary>
internal sealed class DigiCertCertificateOperations
{
    /// <summary>The note filed on a cancelled order when none is given.</summary>
    private const string DefaultCancelNote = "Cancelled by the reseller.";
    private const int MaxNoteLength = 500;

    private readonly ILogger _logger;
    private readonly DigiCertStateReader _states;
    private readonly IDigiCertMarks _marks;

    public DigiCertCertificateOperations(
        ILogger logger,
        DigiCertStateReader states,
        IDigiCertMarks marks)
    {
        _logger = logger;
        _states = states;
        _marks = marks;
    }

    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> StatusAsync(
        IDigiCertApi api,
        PanelService service,
        CancellationToken ct)
    {
        // An unparseable reference answers not found without calling CertCentral.
        if (DigiCertOrderReference.TryParseOrderId(service.ProvisioningRef) is not { } orderId)
        {
            return Task.FromResult(
                ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound());
        }

        return _states.ReadAsync(api, orderId, ct);
    }

    public async Task<ValueResult<IssuedCertificate, PanelRefusalReason>> DownloadAsync(
        IDigiCertApi api,
        PanelService service,
        CancellationToken ct)
    {
        var order = await ReadOrderAsync(api, service, ct);
        if (order.Value is not { } found)
        {
            // ReadOrderAsync gives neither value nor failure for an unparseable reference, and
            // that is answered not found.
            return order.Failure is { } failure
                ? DigiCertOutcomes.Value<IssuedCertificate>(failure)
                : ValueResult<IssuedCertificate, PanelRefusalReason>.NotFound();
        }

        // Only an issued order has a certificate to fetch. Any other status is not ready yet.
        if (found.Status != DigiCertOrderStatuses.Issued)
        {
            return ValueResult<IssuedCertificate, PanelRefusalReason>
                .Refused(PanelRefusalReason.NotReady);
        }

        // An issued order without a certificate id is a reply the adapter cannot use, so it is
        // thrown rather than refused.
        if (found.CertificateId is not { } certificateId)
        {
            throw new DigiCertApiException(
                DigiCertApiFailureKind.Unexpected,
                "get order",
                "an issued order names no certificate");
        }

        var download = await api.DownloadAsync(certificateId, ct);
        return download.Value is { } issued
            ? ValueResult<IssuedCertificate, PanelRefusalReason>.Done(issued)
            : DigiCertOutcomes.Value<IssuedCertificate>(DigiCertStateReader.Failure(download.Failure));
    }

    /// <summary>
    /// Cancels the order. An order whose status does not allow cancelling
    /// is refused without calling CertCentral.
    /// </summary>
    public async Task<PanelActionResult> CancelAsync(
        IDigiCertApi api,
        CertificateActionContext context,
        CancellationToken ct)
    {
        var order = await ReadOrderAsync(api, context.Service, ct);
        if (order.Value is not { } found)
        {
            return order.Failure is { } failure
                ? DigiCertOutcomes.Action(failure)
                : PanelActionResult.NotFound();
        }

        // A cancelled or rejected order is already where cancelling means.
        if (found.Status is DigiCertOrderStatuses.Canceled or DigiCertOrderStatuses.Rejected)
        {
            return PanelActionResult.AlreadyDone();
        }

        if (!DigiCertOrderStatuses.IsCancellable(found.Status))
        {
            return PanelActionResult.Refused(PanelRefusalReason.InvalidState);
        }

        var cancelled = await api.CancelOrderAsync(found.Id, Note(context.Reason), ct);
        // A refusal from CertCentral is passed through as its own outcome, logged with its code.
        if (cancelled.Failure is { } refusal)
        {
            _logger.LogWarning(
                "DigiCert refused to cancel order {OrderId} ({Code}).",
                found.Id,
                refusal.Code);
            return DigiCertOutcomes.Action(refusal);
        }

        _logger.LogInformation("DigiCert order {OrderId} cancelled.", found.Id);
        return PanelActionResult.Done();
    }

    /// <summary>
    /// Places the revocation. A revocation awaiting approval in CertCentral
    /// is not a success: the revocation is marked on the order and the
    /// panel is answered pending.
    /// </summary>
    public async Task<PanelActionResult> RevokeAsync(
        IDigiCertApi api,
        CertificateActionContext context,
        CancellationToken ct)
    {
        var order = await ReadOrderAsync(api, context.Service, ct);
        if (order.Value is not { } found)
        {
            return order.Failure is { } failure
                ? DigiCertOutcomes.Action(failure)
                : PanelActionResult.NotFound();
        }

        // Revoked is already done, and expired can never be revoked. Any other non-issued status
        // may yet become revocable, so it is not ready.
        switch (found.Status)
        {
            case DigiCertOrderStatuses.Revoked:
                return PanelActionResult.AlreadyDone();
            case DigiCertOrderStatuses.Expired:
                return PanelActionResult.Refused(PanelRefusalReason.InvalidState);
            default:
                if (found.Status is not DigiCertOrderStatuses.Issued)
                {
                    return PanelActionResult.Refused(PanelRefusalReason.NotReady);
                }

                // An earlier request still marked on the order answers pending instead of filing a
                // second one.
                if (await _marks.HasRevokeRequestAsync(found.Id, ct))
                {
                    return PanelActionResult.Pending();
                }

                break;
        }

        if (found.CertificateId is not { } certificateId)
        {
            throw new DigiCertApiException(
                DigiCertApiFailureKind.Unexpected,
                "get order",
                "an issued order names no certificate");
        }

        // The mark goes down before the call, so a repeat revoke sees it. A refused or thrown call
        // clears it again.
        await _marks.MarkRevokeRequestedAsync(found.Id, ct);
        DigiCertResult<DigiCertRevocation> revoked;
        try
        {
            revoked = await api.RevokeAsync(certificateId, ct);
        }
        catch
        {
            // Cleared without the caller's token, so a cancelled call clears it too.
            await _marks.ClearRevokeRequestAsync(found.Id, CancellationToken.None);
            throw;
        }

        if (revoked.Value is not { } requested)
        {
            // The request was not filed: the order must not be left
            // marked revoked on the strength of a mark alone.
            await _marks.ClearRevokeRequestAsync(found.Id, ct);
            var refusal = DigiCertStateReader.Failure(revoked.Failure);
            _logger.LogWarning(
                "DigiCert refused to revoke the certificate of order {OrderId} ({Code}).",
                found.Id,
                refusal.Code);
            return DigiCertOutcomes.Action(refusal);
        }

        // The mark is kept on both outcomes below. While the order still reads issued, a repeat
        // revoke answers pending.
        if (requested.Outcome == DigiCertRevokeOutcome.Requested)
        {
            _logger.LogInformation(
                "DigiCert filed a revoke request for order {OrderId}; it waits for approval in CertCentral.",
                found.Id);
            return PanelActionResult.Pending();
        }

        _logger.LogInformation("DigiCert revoked the certificate of order {OrderId}.", found.Id);
        return PanelActionResult.Done();
    }

    /// <summary>
    /// A blank or null reason gives the default note. Otherwise the reason is trimmed and cut to
    /// MaxNoteLength, so a 600-character reason files its first 500.
    /// </summary>
    private static string Note(string? reason) =>
        string.IsNullOrWhiteSpace(reason) ? DefaultCancelNote : reason.Trim() is { Length: <= MaxNoteLength } note
            ? note
            : reason.Trim()[..MaxNoteLength];

    /// <summary>
    /// The order behind a service: its reference names the order id, and
    /// a reference that names none is a service the panel must treat as
    /// gone.
    /// </summary>
    private static async Task<DigiCertResult<DigiCertOrder>> ReadOrderAsync(
        IDigiCertApi api,
        PanelService service,
        CancellationToken ct)
    {
        if (DigiCertOrderReference.TryParseOrderId(service.ProvisioningRef) is not { } orderId)
        {
            // Neither value nor failure: the callers read this as not found.
            return new DigiCertResult<DigiCertOrder>(null, null);
        }

        return await api.GetOrderAsync(orderId, ct);
    }
}
