/*
 * Describes one CertCentral request as data: the HTTP method, an operation name used in failures
 * and logs, the path, an optional JSON body and whether a JSON answer is asked for.
 */
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

internal sealed record DigiCertCall(HttpMethod Method, string Operation, string Path, string? Body, bool ExpectsJson)
{
    public static DigiCertCall Get(string operation, string path) => new(HttpMethod.Get, operation, path, null, ExpectsJson: true);

    public static DigiCertCall GetText(string operation, string path) => new(HttpMethod.Get, operation, path, null, ExpectsJson: false);

    /// <summary>
    /// The body is serialized here with the shared vendor options, so the call carries finished
    /// text.
    /// </summary>
    public static DigiCertCall Send<TBody>(HttpMethod method, string operation, string path, TBody body)
        where TBody : class => new(method, operation, path, JsonSerializer.Serialize(body, DigiCertJson.Options), ExpectsJson: true);

    public static DigiCertCall Put(string operation, string path) => new(HttpMethod.Put, operation, path, null, ExpectsJson: true);

    // The body is never printed.
    public override string ToString() =>
        $"DigiCertCall {{ Method = {Method}, Operation = {Operation}, Path = {Path}, Body = *** }}";
}
