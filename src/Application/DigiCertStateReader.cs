using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Application;

/// <summary>Reads a DigiCert order and where its validation stands off the API, in one place for every operation that needs it.</summary>
internal sealed class DigiCertStateReader
{
    // The operation names recorded against a failure.
    private const string ReadOrder = "get order";
    private const string ReadValidation = "get order validation";

    private readonly ILogger _logger;

    public DigiCertStateReader(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>The order and the steps it still needs done, or the failure that stands between them.</summary>
    public async Task<ValueResult<CertificateOrderState, PanelRefusalReason>> ReadAsync(IDigiCertApi api, long orderId,
        CancellationToken ct)
    {
        var order = await api.GetOrderAsync(orderId, ct);
        // A lookup that returned no value answers with the failure it carried instead of an order
        // state.
        if (order.Value is not { } found)
        {
            return DigiCertOutcomes.Value<CertificateOrderState>(Failure(order.Failure));
        }

        // An order status with no panel equivalent throws rather than being guessed at, so an
        // unfamiliar status is never shown as a known one.
        var status = DigiCertOrderStatuses.ToStatus(found.Status)
                     ?? throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, ReadOrder,
                         "the order status is not one the plugin knows");

        // Only a certificate that has yet to be issued still has to be validated; once issued the
        // certificate stands on its own and the steps would be noise.
        IReadOnlyList<CertificateValidationStep> steps = status is CertificateStatus.Pending
            or CertificateStatus.Configuration
                ? await StepsAsync(api, orderId, ct)
                : [];
        return ValueResult<CertificateOrderState, PanelRefusalReason>.Done(new CertificateOrderState(
            DigiCertOrderReference.ToProvisioningRef(found.Id), status, steps));
    }

    /// <summary>The failure a lookup answered with, required to be present.</summary>
    internal static DigiCertFailure Failure(DigiCertFailure? failure)
    {
        // A result without a value must carry a failure. One that carries neither breaks that rule
        // and throws.
        return failure ?? throw new InvalidOperationException("A result without a value carries a failure.");
    }

    /// <summary>What the customer still owes towards each name the certificate covers.</summary>
    private async Task<IReadOnlyList<CertificateValidationStep>> StepsAsync(IDigiCertApi api, long orderId, CancellationToken ct)
    {
        var validation = await api.GetValidationAsync(orderId, ct);
        if (validation.Value is not { } state)
        {
            // The order is known to exist, so a validation that cannot be read is a transient fault,
            // not a reason to refuse the order: report the plain fact and read the steps again later.
            _logger.LogWarning("DigiCert order {OrderId} validation could not be read ({Code}).", orderId,
                Failure(validation.Failure).Code);
            return [];
        }

        // The random value is order-level, one per order, and is read once for every name that is
        // validated by HTTP or DNS and still has to be validated. It is read not at all otherwise, so
        // an order with nothing left to validate makes no second request.
        string? token = NeedsToken(state) ? await RandomValueAsync(api, orderId, ct) : null;

        var steps = new List<CertificateValidationStep>();
        foreach (DigiCertNameValidation names in state.Names)
        {
            // An unknown step status throws and discards the whole read, including any steps
            // already built.
            var status = DigiCertStepStatuses.ToStatus(names.Status)
                         ?? throw new DigiCertApiException(DigiCertApiFailureKind.Unexpected, ReadValidation,
                             "a validation status is not one the plugin knows");
            // A name group's own method wins. The order's method applies only where the group
            // gives none.
            var method = DigiCertDcvMethods.FromWire(names.Method ?? state.OrderDcvMethod);
            foreach (var dnsName in names.DnsNames)
            {
                // This adds one step per DNS name, and every name in a group shares the group's
                // status and method. A group with two names yields two steps.
                steps.Add(Step(dnsName, names.BaseDomain, method, status, token));
            }
        }
        return steps;
    }

    /// <summary>True when at least one name is validated by HTTP or DNS and still has to be validated.</summary>
    private static bool NeedsToken(DigiCertValidation state) =>
        state.Names.Any(names =>
            DigiCertStepStatuses.ToStatus(names.Status) == CertificateValidationStepStatus.Pending
            && DigiCertDcvMethods.FromWire(names.Method ?? state.OrderDcvMethod) is CertificateDcvMethod.HttpToken
                or CertificateDcvMethod.DnsCnameToken or CertificateDcvMethod.DnsTxtToken);

    /// <summary>The random value behind the HTTP and DNS methods, read once for the order.</summary>
    private async Task<string?> RandomValueAsync(IDigiCertApi api, long orderId, CancellationToken ct)
    {
        var random = await api.GetRandomValueAsync(orderId, ct);
        // A missing random value is logged, not failed. The steps are still returned, only without
        // the records that perform them.
        if (random.Value is null)
        {
            _logger.LogWarning("DigiCert order {OrderId} random value could not be read ({Code}).", orderId,
                Failure(random.Failure).Code);
        }
        return random.Value;
    }

    private static CertificateValidationStep Step(string name, string? baseDomain, CertificateDcvMethod? method,
        CertificateValidationStepStatus status, string? token)
    {
        var step = new CertificateValidationStep(name, method, status);

        // Only a step that still has to be done carries the record that performs it.
        if (status is not CertificateValidationStepStatus.Pending || token is null)
        {
            return step;
        }

        return method switch
        {
            CertificateDcvMethod.HttpToken => step with
            {
                HttpUrl = DigiCertDcvInstructions.HttpUrl(name),
                HttpContent = token,
            },
            CertificateDcvMethod.DnsCnameToken => step with
            {
                CnameHost = DigiCertDcvInstructions.CnameHost(baseDomain ?? name),
                CnameTarget = DigiCertDcvInstructions.CnameTarget(token),
            },
            CertificateDcvMethod.DnsTxtToken => step with
            {
                TxtRecordName = DigiCertDcvInstructions.TxtRecordName(baseDomain ?? name),
                TxtRecordValue = token,
            },
            _ => step,
        };
    }
}
