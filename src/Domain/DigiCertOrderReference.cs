using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>The one place that knows how this CA's order ids, alternative ids, and the panel's references meet.</summary>
public static class DigiCertOrderReference
{
    /// <summary>
    /// 18 digits reach at most 999,999,999,999,999,999, below long.MaxValue (19 digits), so
    /// long.Parse cannot overflow.
    /// </summary>
    private const int MaxOrderIdDigits = 18;

    /// <summary>
    /// The panel's service reference as the lowercase-hex SHA-256 tag DigiCert's <c>alternative_order_id</c> field
    /// carries and the account's own orders are searched by.
    /// </summary>
    public static string AlternativeOrderId(string serviceReference)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serviceReference);
        // SHA-256 gives 32 bytes, or 64 hex chars. ToHexString emits uppercase, so it is lowered
        // to the lowercase tag form. The same reference always yields the same tag.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serviceReference))).ToLowerInvariant();
    }

    /// <summary>
    /// Reads the account's OWN positive id from a <c>provisioningRef</c>. Null when the ref is absent, not an integer,
    /// or not positive. Digit count limited to 18 to prevent <see cref="OverflowException"/> from long.Parse on
    /// arbitrarily long digit strings.
    /// </summary>
    public static long? TryParseOrderId(string? provisioningRef)
    {
        // char.IsAsciiDigit rejects signs, spaces and non-ASCII digits, so long.Parse only ever
        // sees 0-9.
        if (string.IsNullOrEmpty(provisioningRef) || provisioningRef.Length > MaxOrderIdDigits ||
            !provisioningRef.All(char.IsAsciiDigit))
        {
            return null;
        }

        long id = long.Parse(provisioningRef, CultureInfo.InvariantCulture);
        // "000" parses to 0 and is refused. Leading zeros pass: "0042" gives 42.
        return id > 0 ? id : null;
    }

    /// <summary>
    /// The <c>provisioningRef</c> form of an order id — deliberately a bare, unprefixed integer.
    /// </summary>
    public static string ToProvisioningRef(long orderId) => orderId.ToString(CultureInfo.InvariantCulture);
}
