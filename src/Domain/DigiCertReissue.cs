namespace Renrelia.Hostpanel.Plugins.DigiCert.Domain;

// The carried detail set for one reissue: CSR plus the optional detail.
// OrderId is DigiCert's own order id, threaded through unchanged. The CSR is
// masked in ToString.
public sealed record DigiCertReissue(
    long OrderId,
    string Csr,
    string? CommonName,
    IReadOnlyList<string> Sans,
    string? DcvMethod)
{
    /// <summary>
    /// Replaces the generated ToString, so Csr, CommonName, Sans and DcvMethod are never printed.
    /// </summary>
    public override string ToString() => $"DigiCertReissue {{ OrderId = {OrderId}, Csr = *** }}";
}
