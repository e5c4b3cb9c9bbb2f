/*
 * Collects the literal strings for DigiCert requests, DigiCert's own codes and per-operation
 * labels, all as compile-time constants.
 */
namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;

internal static class DigiCertWireWords
{
    /// <summary>
    /// Lowercase request words, hyphenated where multi-word, unlike the spaced labels below.
    /// </summary>
    public const string Validation   = "validation";
    public const string RandomValue  = "dcv-random-value";
    public const string Reissue      = "reissue";

    // DigiCert's own codes.
    public const string Status             = "status";
    public const string Canceled           = "canceled";
    /// <summary>
    /// Names the SHA-256 algorithm in lowercase.
    /// </summary>
    public const string SignatureHash      = "sha256";
    public const string PaymentBalance     = "balance";
    /// <summary>
    /// The one camel-case code in this group.
    /// </summary>
    public const string CessationOfOperation = "cessationOfOperation";

    /// <summary>
    /// Operation labels are lowercase phrases with spaces rather than hyphens.
    /// </summary>
    public const string ListProducts     = "list products";
    public const string GetProduct       = "get product";
    public const string ListPrices       = "list prices";
    public const string FindOrders       = "find orders";
    public const string GetOrder         = "get order";
    public const string GetValidation    = "get order validation";
    public const string GetRandomValue   = "get random value";
    public const string PlaceOrder       = "place order";
    /// <summary>
    /// Holds the same text as Reissue, so the two cannot be told apart by value.
    /// </summary>
    public const string ReissueOrder     = "reissue";
    public const string CancelOrder      = "cancel order";
    public const string RevokeCertificate = "revoke certificate";
    public const string DownloadCertificate = "download certificate";
    public const string CheckAccess      = "check access";
}
