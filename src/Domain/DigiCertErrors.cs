using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The closed set of DigiCert <c>errors[].code</c> words the plugin branches on.</summary>
public static class DigiCertErrors
{
    /// <summary>The account (<c>X-Auth-Token</c> holder) cannot see the requested resource.</summary>
    public const string NotFound = "not_found";

    /// <summary>The requested product does not exist.</summary>
    public const string NotFoundProduct = "not_found|product";

    /// <summary>The acting USER lacks the permission for the action.</summary>
    public const string MissingPermission = "access_denied|missing_permission";

    /// <summary>The token itself cannot act for that organization.</summary>
    public const string CannotAccessOrganization = "user_cannot_access_organization";

    /// <summary>CSR-specific DigiCert faults (<c>csr_malformed</c>, <c>csr_key_size_invalid</c>, …).</summary>
    public const string CsrPrefix = "csr_";

    /// <summary>The DNS validation method was refused.</summary>
    public const string InvalidDnsMethod = "invalid_dns_method";

    /// <summary>A wildcard name was made to validate by an unsupported method.</summary>
    public const string InvalidWildcardDcvMethod = "invalid_wildcard_dcv_method";

    /// <summary>The account profile does not permit the product.</summary>
    public const string ProductNotAllowed = "product_not_allowed";

    /// <summary>Several products carry the base's name and none the requested validity.</summary>
    public const string AmbiguousProduct = "ambiguous_product";

    /// <summary>
    /// The refusal of a CANCEL on an order that is no longer pending, paired with
    /// <see cref="DigiCertOrderStatuses.Canceled"/>.
    /// </summary>
    public const string OrderNotPending = "order_not_pending";

    /// <summary>
    /// Classifies a DigiCert error response into its panel reason. CSR faults map to
    /// <see cref="PanelRefusalReason.BadRequest"/>, a refused validation method to
    /// <see cref="PanelRefusalReason.InvalidDcvMethod"/>, a missing or disallowed product to
    /// <see cref="PanelRefusalReason.Unavailable"/>, permission refusals to <see cref="PanelRefusalReason.Forbidden"/>.
    /// An unmapped code inside a 4xx is <see cref="PanelRefusalReason.Unclassified"/>.
    /// Rate limits and 5xx are NOT panel refusals — the caller falls through to the API-failure lane.
    /// Returns null when no refusal should be synthesized.
    /// </summary>
    public static DigiCertFailure? Classify(HttpStatusCode status, string? code)
    {
        // A null code leaves nothing to classify. 429 and every 5xx return null here so the caller
        // can send them through KindOf to the API-failure lane instead of turning them into a
        // refusal.
        if (code is null || status == HttpStatusCode.TooManyRequests || (int)status >= 500)
        {
            return null;
        }

        // Arm order matters: "not_found|product" also starts with "not_found", so the exact
        // product arm must stay first or it becomes a NotFound kind instead of an Unavailable
        // refusal. A 404 with any other code, and any status not listed, yields null.
        return status switch
        {
            HttpStatusCode.NotFound when code == NotFoundProduct => Refuse(PanelRefusalReason.Unavailable, code),
            HttpStatusCode.NotFound when code.StartsWith(NotFound, StringComparison.Ordinal) =>
                new DigiCertFailure(
                    DigiCertFailureKind.NotFound,
                    PanelRefusalReason.Unclassified,
                    code),
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => Refuse(PanelRefusalReason.Forbidden, code),
            HttpStatusCode.BadRequest or HttpStatusCode.Conflict or HttpStatusCode.UnprocessableEntity =>
                Refuse(Reason(code), code),
            _ => null,
        };
    }

    /// <summary>
    /// The API-failure kind for a status that is not a panel refusal: rate limits keep their own
    /// lane so <c>integration_ratelimited</c> stays a distinct, agent-branchable error class.
    /// </summary>
    public static DigiCertApiFailureKind KindOf(HttpStatusCode status) =>
        status == HttpStatusCode.TooManyRequests
            ? DigiCertApiFailureKind.RateLimited
            : (int)status >= 500
                ? DigiCertApiFailureKind.ServerError
                : DigiCertApiFailureKind.Unexpected;

    /// <summary>
    /// Only reached for 400, 409 and 422. A 401 or 403 is Forbidden whatever its code.
    /// </summary>
    private static PanelRefusalReason Reason(string code)
    {
        // CSR faults are an open family matched by prefix (csr_malformed, csr_key_size_invalid,
        // …), so this check runs before the closed switch.
        if (code.StartsWith(CsrPrefix, StringComparison.Ordinal))
        {
            return PanelRefusalReason.BadRequest;
        }

        // Permission words that arrive inside a 400, 409 or 422 still become Forbidden here, just
        // as a 401 or 403 would.
        return code switch
        {
            InvalidDnsMethod or InvalidWildcardDcvMethod => PanelRefusalReason.InvalidDcvMethod,
            ProductNotAllowed or AmbiguousProduct => PanelRefusalReason.Unavailable,
            CannotAccessOrganization or MissingPermission => PanelRefusalReason.Forbidden,
            _ => PanelRefusalReason.Unclassified,
        };
    }

    /// <summary>
    /// Each refusal keeps the raw code, so the exact DigiCert word survives even when the reason is
    /// Unclassified.
    /// </summary>
    private static DigiCertFailure Refuse(PanelRefusalReason reason, string code) =>
        new(DigiCertFailureKind.Refused, reason, code);
}

/// <summary>The classification of one DigiCert error response.</summary>
public sealed record DigiCertFailure(
    DigiCertFailureKind Kind,
    PanelRefusalReason Reason,
    string Code);
