namespace Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;

/// <summary>
/// The panel's store of what the plugin has recorded against a service's certificate; the one source
/// the management actions decide from and the one any upgrade merges through. Writes the record
/// through: it does not return until the store has completed the change.
/// </summary>
public interface IDigiCertMarks
{
    /// <summary>Whether a customer revocation request is recorded against the order.</summary>
    Task<bool> HasRevokeRequestAsync(long orderId, CancellationToken ct);

    /// <summary>Records a customer revocation request against the order.</summary>
    Task MarkRevokeRequestedAsync(long orderId, CancellationToken ct);

    /// <summary>Drops a customer revocation request recorded against the order.</summary>
    Task ClearRevokeRequestAsync(long orderId, CancellationToken ct);
}
