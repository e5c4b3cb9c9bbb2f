using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>
/// The three certificate operations: order, find and reissue.
/// </summary>
internal sealed class DigiCertOrderOperations
{
    private readonly ILogger _logger;
    private readonly DigiCertStateReader _states;

    public DigiCertOrderOperations(ILogger logger, DigiCertStateReader states)
    {
        _logger = logger;
        _states = states;
    }

    /// <summary>
    /// Places the order, or finds the one that already records it.
    /// </summary>
    /// <remarks>
    /// A retried order is looked up first by its alternative order id, so a
    /// certificate already placed under it is returned rather than charged
    /// again.
    /// </remarks>
    /// <param name="api">The API client.</param>
    /// <param name="context">The state the panel sent with the request.</param>
    /// <param name="renewalOfOrderId">
    /// The certificate being renewed, or <c>null</c> for a new order.
    /// </param>
    /// <param name="ct">Cancels the work.</param>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> OrderAsync(
        IDigiCertApi api, CertificateOrderContext context, long? renewalOfOrderId, CancellationToken ct)
    {
        // Order and find derive the same alternative order id from the service reference, so a
        // retried order finds what an earlier attempt placed.
        var reference = DigiCertOrderReference.AlternativeOrderId(context.ServiceReference);

        var existing = await FindAsync(api, reference, ct);
        // Any outcome but NotFound stops here. A failed lookup is returned as is, so an order is
        // never placed while it is unknown whether one exists.
        if (existing.Outcome != PanelOperationOutcome.NotFound)
        {
            return existing.Value is { } state
                ? ValueResult<CertificateOrderState, PanelRefusalReason>.AlreadyDone(state)
                : existing;
        }

        // Check leaves the order null on every refusal; the null test also lets the compiler treat
        // the order as non-null below, with InvalidInput as the fallback reason.
        var refusal = Check(context, reference, renewalOfOrderId, out var order);
        if (refusal is not null || order is null)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(
                refusal ?? PanelRefusalReason.InvalidInput);
        }

        var result = await api.PlaceOrderAsync(order, ct);
        if (result.Value is not { } placed)
        {
            var failure = DigiCertStateReader.Failure(result.Failure);
            _logger.LogWarning("DigiCert refused an order for product {ProductId} ({Code}).",
                order.ProductId, failure.Code);
            // A not-found from placing becomes a refusal. A plain NotFound result from OrderAsync
            // would read as "no order exists".
            return failure.Kind == DigiCertFailureKind.NotFound
                ? ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(PanelRefusalReason.NotFound)
                : DigiCertOutcomes.Value<CertificateOrderState>(failure);
        }

        _logger.LogInformation("DigiCert order {OrderId} placed for product {ProductId}.",
            placed.OrderId, order.ProductId);

        // A fresh order is always reported Pending with an empty list. Its provisioning ref is
        // built from the upstream order id, not from the alternative id.
        return ValueResult<CertificateOrderState, PanelRefusalReason>.Done(new CertificateOrderState(
            DigiCertOrderReference.ToProvisioningRef(placed.OrderId),
            CertificateStatus.Pending,
            []));
    }

    /// <summary>Finds the order the upstream account holds for this product.</summary>
    /// <param name="api">The API client.</param>
    /// <param name="context">The service reference the find was given.</param>
    /// <param name="ct">Cancels the work.</param>
    public Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindAsync(
        IDigiCertApi api, CertificateFindContext context, CancellationToken ct) =>
        FindAsync(api, DigiCertOrderReference.AlternativeOrderId(context.ServiceReference), ct);

    /// <summary>
    /// Reissues an issued order.
    /// </summary>
    /// <param name="api">The API client.</param>
    /// <param name="context">The state the panel sent with the request.</param>
    /// <param name="ct">Cancels the work.</param>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReissueAsync(
        IDigiCertApi api, CertificateReissueContext context, CancellationToken ct)
    {
        // An unparseable provisioning ref is answered as NotFound without calling the API.
        if (DigiCertOrderReference.TryParseOrderId(context.Service.ProvisioningRef) is not { } orderId)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();
        }

        var current = await api.GetOrderAsync(orderId, ct);
        if (current.Value is not { } order)
        {
            return DigiCertOutcomes.Value<CertificateOrderState>(DigiCertStateReader.Failure(current.Failure));
        }
        // This is an exact, case-sensitive match against the upstream status string.
        if (order.Status != DigiCertOrderStatuses.Issued)
        {
            // Only an issued order is reissued.
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(
                PanelRefusalReason.NotIssued);
        }

        // The CSR is checked only after the status, so a bad CSR on an unissued order is reported
        // as NotIssued.
        var csr = DigiCertCsr.TryFlatten(context.CsrPem);
        if (csr is null)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.Refused(
                PanelRefusalReason.InvalidCsr);
        }

        var reissue = new DigiCertReissue(orderId, csr, context.CommonName, context.Sans,
            DigiCertDcvMethods.ToWire(context.Dcv.Method));
        var result = await api.ReissueAsync(reissue, ct);
        if (result.Value is null)
        {
            var failure = DigiCertStateReader.Failure(result.Failure);
            _logger.LogWarning("DigiCert refused a reissue of order {OrderId} ({Code}).",
                orderId, failure.Code);
            return DigiCertOutcomes.Value<CertificateOrderState>(failure);
        }

        _logger.LogInformation("DigiCert order {OrderId} reissue requested.", orderId);

        // The order id is unchanged; the state moves to AwaitingReissue.
        return ValueResult<CertificateOrderState, PanelRefusalReason>.Done(new CertificateOrderState(
            DigiCertOrderReference.ToProvisioningRef(orderId),
            CertificateStatus.AwaitingReissue,
            []));
    }

    private async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> FindAsync(
        IDigiCertApi api, string alternativeOrderId, CancellationToken ct)
    {
        var listed = await api.FindOrderIdsAsync(alternativeOrderId, ct);
        if (listed.Value is not { } ids)
        {
            return DigiCertOutcomes.Value<CertificateOrderState>(DigiCertStateReader.Failure(listed.Failure));
        }
        // An empty list is the only path that returns NotFound, and OrderAsync takes NotFound as
        // leave to place an order.
        if (ids.Count == 0)
        {
            return ValueResult<CertificateOrderState, PanelRefusalReason>.NotFound();
        }
        if (ids.Count > 1)
        {
            // One certificate is sold once, so two live orders mean one of
            // them is unintended; the first is read and the rest logged.
            _logger.LogWarning(
                "DigiCert holds {Count} orders under one service reference; the first, {OrderId}, is used.",
                ids.Count, ids[0]);
        }

        // A listed order that then reads as NotFound throws instead. Returning NotFound would let
        // OrderAsync place a duplicate.
        var state = await _states.ReadAsync(api, ids[0], ct);
        return state.Outcome == PanelOperationOutcome.NotFound
            ? throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, "get order",
                "a listed order could not be read")
            : state;
    }

    /// <summary>
    /// Checks a new order against what the plugin can place. Pure, so the
    /// rules sit in one place and read in one place.
    /// </summary>
    private static PanelRefusalReason? Check(
        CertificateOrderContext context, string alternativeOrderId, long? renewalOfOrderId,
        out DigiCertNewOrder? order)
    {
        order = null;

        // A malformed product id and an unsupported term are both reported as NotFound, not
        // InvalidInput.
        if (!DigiCertProductRules.IsWellFormedId(context.ProductId)
            || DigiCertProductRules.YearsOf(context.TermMonths) is not { } years)
        {
            return PanelRefusalReason.NotFound;
        }

        var csr = DigiCertCsr.TryFlatten(context.CsrPem);
        if (csr is null)
        {
            return PanelRefusalReason.InvalidCsr;
        }

        // Without an organisation contact the order goes ahead with no trusted name. Only a
        // supplied contact is validated.
        DigiCertPersonName? trustedName = null;
        if (context.Organization is { } contact)
        {
            // The organisation contact needs a usable person name and a full
            // postal address; refuse here rather than at the API.
            trustedName = DigiCertPersonName.Of(contact);
            if (trustedName is null || string.IsNullOrWhiteSpace(contact.Region)
                || string.IsNullOrWhiteSpace(contact.PostalCode))
            {
                return PanelRefusalReason.InvalidInput;
            }
        }

        order = new DigiCertNewOrder(
            context.ProductId, years, csr, context.CommonName, context.Sans,
            DigiCertDcvMethods.ToWire(context.Dcv.Method),
            Approvers(context), context.Organization,
            trustedName, alternativeOrderId, renewalOfOrderId);
        return null;
    }

    /// <summary>
    /// The approver list for an email-validated order.
    /// </summary>
    /// <remarks>
    /// Each name, the common name first, that has an approver email gets
    /// one approver.
    /// </remarks>
    private static IReadOnlyList<DigiCertApprover> Approvers(CertificateOrderContext context)
    {
        if (context.Dcv.Method != CertificateDcvMethod.Email)
        {
            // Other validation methods send no approvers.
            return [];
        }

        var approvers = new List<DigiCertApprover>();
        // The common name comes first and the SANs follow in their given order.
        foreach (var name in context.Sans.Prepend(context.CommonName))
        {
            var email = context.Dcv.ApproverEmailFor(name);
            // Names with no approver email, or only whitespace, are skipped without a refusal; the
            // kept email is trimmed.
            if (email is { Length: > 0 } && !string.IsNullOrWhiteSpace(email))
            {
                approvers.Add(new DigiCertApprover(name, email.Trim()));
            }
        }
        return approvers;
    }
}
