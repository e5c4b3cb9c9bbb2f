/*
 * Builds the relative paths that DigiCertEndpoint.Resolve places after the base path. Product
 * names and alternate order ids go through Uri.EscapeDataString, so a slash or question mark
 * inside them stays within one segment. Numeric ids are printed with the invariant culture, so the
 * digits do not depend on the current culture.
 */
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;

/// <summary>
/// Every relative address this extension uses, written out.
/// </summary>
internal static class DigiCertPaths
{
    public const string Products = "product";
    public const string Pricing = "product/pricing";
    public const string Me = "user/me";

    /// <summary>The download format that leaves out the root certificate.</summary>
    public const string PemWithoutRoot = "pem_noroot";

    public static string Product(string nameId) => "product/" + Uri.EscapeDataString(nameId);

    public static string NewOrder(string nameId) => "order/certificate/" + Uri.EscapeDataString(nameId);

    public static string Alternate(string alternativeOrderId) =>
        "order/alternate/" + Uri.EscapeDataString(alternativeOrderId);

    /// <summary>
    /// Without an action this gives order/certificate/42 for id 42. With one it adds a slash and
    /// the action, so "status" gives order/certificate/42/status.
    /// </summary>
    public static string Order(long orderId, string? action = null) =>
        action is null
            ? "order/certificate/" + orderId.ToString(CultureInfo.InvariantCulture)
            : "order/certificate/" + orderId.ToString(CultureInfo.InvariantCulture) + "/" + action;

    public static string Revoke(long certificateId) =>
        "certificate/" + certificateId.ToString(CultureInfo.InvariantCulture) + "/revoke";

    /// <summary>
    /// For example, Download(7) gives certificate/7/download/format/pem_noroot.
    /// </summary>
    public static string Download(long certificateId) =>
        "certificate/" + certificateId.ToString(CultureInfo.InvariantCulture) + "/download/format/" + PemWithoutRoot;
}
