// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>An HTTP exchange that did not give a usable answer.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"HTTP exchange failed: {fault}.", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>The panel's HTTP rules: a deadline on each step, a bound on the body, and the final host.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    /// <summary>Sends the request and returns once the response headers are read.</summary>
    public Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, TimeSpan deadline,
        CancellationToken ct) =>
        WithinAsync(deadline, token => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token), ct);

    /// <summary>Reads the body, refusing one of more than <paramref name="maxBytes"/>.</summary>
    public Task<byte[]> ReadBoundedAsync(HttpResponseMessage response, int maxBytes, TimeSpan deadline,
        CancellationToken ct)
    {
        if (response.Content.Headers.ContentLength > maxBytes)
        {
            throw new PluginHttpException(PluginHttpFault.BodyTooLarge);
        }

        return WithinAsync(deadline, async token =>
        {
            await using var stream = await response.Content.ReadAsStreamAsync(token);
            using var body = new MemoryStream();
            var chunk = new byte[16 * 1024];
            int read;
            while ((read = await stream.ReadAsync(chunk, token)) > 0)
            {
                if (body.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.BodyTooLarge);
                }

                body.Write(chunk, 0, read);
            }

            return body.ToArray();
        }, ct);
    }

    /// <summary>Refuses a response whose request went to another scheme, host or port than the base address.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri baseAddress)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is null
            || !string.Equals(final.Scheme, baseAddress.Scheme, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(final.Host, baseAddress.Host, StringComparison.OrdinalIgnoreCase)
            || final.Port != baseAddress.Port)
        {
            throw new PluginHttpException(PluginHttpFault.UnexpectedHost);
        }
    }

    // A cancellation that is not the caller's own is the deadline passing; a failed connection is unreachable.
    private async Task<T> WithinAsync<T>(TimeSpan deadline, Func<CancellationToken, Task<T>> run, CancellationToken ct)
    {
        using var timer = new CancellationTokenSource(deadline, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timer.Token);
        try
        {
            return await run(linked.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, exception);
        }
    }
}
