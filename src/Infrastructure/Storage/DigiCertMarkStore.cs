/*
 * Records per order id whether a revoke request was made, as one plugin-store entry whose presence
 * is the flag.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.DigiCert.Application.Interfaces;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Storage;

/// <summary>Plugin-store backed revoke-request marks.</summary>
internal sealed class DigiCertMarkStore(IPluginStore store) : IDigiCertMarks
{
    private const string RevokePrefix = "revoke-requested:";
    private const string Present = "1";

    public async Task<bool> HasRevokeRequestAsync(long orderId, CancellationToken ct) =>
        await store.GetAsync(Key(orderId), ct) is not null;

    public Task MarkRevokeRequestedAsync(long orderId, CancellationToken ct) =>
        store.SetAsync(Key(orderId), Present, ct);

    public Task ClearRevokeRequestAsync(long orderId, CancellationToken ct) =>
        store.RemoveAsync(Key(orderId), ct);

    /// <summary>
    /// The invariant culture keeps the key the same across locales; for example, order 42 gives
    /// "revoke-requested:42".
    /// </summary>
    private static string Key(long orderId) => RevokePrefix + orderId.ToString(CultureInfo.InvariantCulture);
}
