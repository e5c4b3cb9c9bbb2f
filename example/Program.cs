// The panel's part: creates the DigiCert provider with its real classes, hands it the panel's services,
// and runs the one operation the command names with the context read from a JSON file.
using System.Net.Security;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Certificates;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.DigiCert.Application;

// Settings come only from environment variables: CERTCENTRAL_ADDRESS picks the transport's fixed
// endpoint, and PANEL_STORE picks the store file.
var configuration = new ConfigurationBuilder().AddEnvironmentVariables().Build();
// With the threshold at Trace, every log level goes to standard error, so standard output carries
// only the JSON result, the usage text or an exception message.
using var logging = LoggerFactory.Create(builder =>
    builder.AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
var provider = new DigiCertProvisioningProvider(configuration, logging.CreateLogger<DigiCertProvisioningProvider>(),
    new PanelTransport(configuration["CERTCENTRAL_ADDRESS"]),
    new PanelFileStore(configuration["PANEL_STORE"] ?? "panel-store.json"));

// The same options read the context and write the result. Names match without regard to case,
// enums travel as their names, and the relaxed encoder leaves characters such as non-ASCII letters
// unescaped.
var json = new JsonSerializerOptions
{
    PropertyNameCaseInsensitive = true,
    WriteIndented = true,
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    Converters = { new JsonStringEnumConverter() },
};
// The context is read only when a case calls this. The switch runs only when there are at least
// two arguments, so args[1] exists here.
T Context<T>() => JsonSerializer.Deserialize<T>(File.ReadAllText(args[1]), json)!;
var ct = CancellationToken.None;

try
{
    // Fewer than two arguments, or a command not in the list, leave result null and lead to the
    // usage text.
    object? result = args.Length < 2 ? null : args[0] switch
    {
        "products" => await provider.ListProductsAsync(Context<CertificateCatalogContext>(), ct),
        "order" => await provider.OrderAsync(Context<CertificateOrderContext>(), ct),
        "find" => await provider.FindOrderAsync(Context<CertificateFindContext>(), ct),
        "status" => await provider.GetStatusAsync(Context<PanelAccountContext>(), ct),
        "download" => await provider.DownloadAsync(Context<PanelAccountContext>(), ct),
        "reissue" => await provider.ReissueAsync(Context<CertificateReissueContext>(), ct),
        "renew" => await provider.RenewAsync(Context<CertificateRenewContext>(), ct),
        "cancel" => await provider.CancelAsync(Context<CertificateActionContext>(), ct),
        "revoke" => await provider.RevokeAsync(Context<CertificateActionContext>(), ct),
        "test" => await provider.TestServerConnectionAsync(Context<PanelTestConnectionContext>(), ct),
        _ => null,
    };
    if (result is null)
    {
        Console.WriteLine("Usage: <command> <context.json>; commands: products, order, find, status, download, "
                          + "reissue, renew, cancel, revoke, test");
        return 1;
    }

    Console.WriteLine(JsonSerializer.Serialize(result, json));
    return 0;
}
catch (Exception exception)
{
    // Any failure, including a missing context file or JSON that does not fit the context type,
    // prints only its message and exits with 1.
    Console.WriteLine(exception.Message);
    return 1;
}

/// <summary>
/// The panel's outbound HTTP. With an address (host:port) it connects there whatever host the request names,
/// and accepts that server's certificate for the host the request names.
/// </summary>
internal sealed class PanelTransport(string? address) : IPanelTransport
{
    public HttpClient CreateClient()
    {
        // Without an address the client uses the default handler and connects to whatever host
        // each request names.
        if (string.IsNullOrEmpty(address))
        {
            return new HttpClient();
        }

        // The split is at the last colon, so "localhost:5001" gives host "localhost" and port
        // 5001. An address with no colon or with a non-numeric port throws here, when a client is
        // created.
        var colon = address.LastIndexOf(':');
        var (host, port) = (address[..colon], int.Parse(address[(colon + 1)..]));
        return new HttpClient(new SocketsHttpHandler
        {
            ConnectCallback = async (_, ct) =>
            {
                // The callback ignores the endpoint the handler asks for, so every connection goes
                // to the fixed host and port. TLS still runs against the host in the request's
                // URI.
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(host, port, ct);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    // The socket is disposed here only when the connect fails. Once it succeeds,
                    // the NetworkStream owns it and closes it.
                    socket.Dispose();
                    throw;
                }
            },
            SslOptions = { RemoteCertificateValidationCallback = (_, _, _, errors) =>
                (errors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None },
        });
    }
}

/// <summary>The panel's store for the plug-in: its keys kept in a JSON file, so they outlive one run.</summary>
internal sealed class PanelFileStore(string path) : IPluginStore
{
    public Task<string?> GetAsync(string key, CancellationToken ct) => Task.FromResult(Load().GetValueOrDefault(key));

    public Task SetAsync(string key, string value, CancellationToken ct) => SaveAsync(keys => keys[key] = value, ct);

    public Task RemoveAsync(string key, CancellationToken ct) => SaveAsync(keys => keys.Remove(key), ct);

    /// <summary>
    /// A missing file, or a file holding JSON null, counts as an empty store.
    /// </summary>
    private Dictionary<string, string> Load() => File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    /// <summary>
    /// Every change reloads the whole file, applies one edit and rewrites it. Removing a key that
    /// is absent still rewrites the file unchanged.
    /// </summary>
    private Task SaveAsync(Action<Dictionary<string, string>> change, CancellationToken ct)
    {
        var keys = Load();
        change(keys);
        return File.WriteAllTextAsync(path, JsonSerializer.Serialize(keys), ct);
    }
}
