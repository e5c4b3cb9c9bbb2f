namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

/// <summary>
/// The certificate signing request sent with an order.
///
/// The request is flattened by dropping its line breaks. The check is structural on purpose:
/// header and footer, body characters that are all base64 or whitespace, and no private key
/// pasted over from the wrong text box.
/// </summary>
public static class DigiCertCsr
{
    private const string Header = "-----BEGIN CERTIFICATE REQUEST-----";
    private const string Footer = "-----END CERTIFICATE REQUEST-----";
    private const string PrivateKeyMarker = "PRIVATE KEY";

    /// <summary>Comfortably above any real PKCS#10 CSR.</summary>
    private const int MaxLength = 64 * 1024;

    public static string? TryFlatten(string pem)
    {
        // Length is checked before any scan, so an oversized paste is refused cheaply.
        if (string.IsNullOrWhiteSpace(pem) || pem.Length > MaxLength)
        {
            return null;
        }

        // This runs on the raw text before trimming and matches in any letter case.
        if (pem.Contains(PrivateKeyMarker, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var block = pem.Trim();
        // The length check keeps the body slice below from overlapping the markers.
        if (block.Length < Header.Length + Footer.Length
            || !block.StartsWith(Header, StringComparison.Ordinal)
            || !block.EndsWith(Footer, StringComparison.Ordinal)
            || block.IndexOf(Header, 1, StringComparison.Ordinal) >= 0)
        {
            return null;
        }

        // Only the text between the markers is character-checked, because the markers themselves
        // hold '-' and spaces.
        var body = block[Header.Length..^Footer.Length];
        if (!body.All(character => char.IsWhiteSpace(character) || IsBase64Character(character)))
        {
            return null;
        }

        // Only CR and LF are dropped, while spaces and tabs stay, so "A\r\nB" becomes "AB".
        return string.Concat(block.Where(character => character is not ('\n' or '\r')));
    }

    // ASCII letters and digits, '+', '/' and the '=' padding.
    private static bool IsBase64Character(char character) =>
        char.IsAsciiLetterOrDigit(character)
        || character switch
        {
            '+' => true,
            '/' => true,
            '=' => true,
            _ => false,
        };
}
