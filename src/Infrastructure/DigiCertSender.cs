/*
 * Sends a DigiCertCall through the SDK's PluginHttp and turns what comes back into a
 * DigiCertResult or a thrown DigiCertApiException. ExchangeAsync builds and signs the request,
 * sends it under the configured deadline, refuses redirects and foreign final hosts, reads the
 * body up to a byte limit and classifies the answer by status. A 2xx answer is accepted as a
 * DigiCertReply. A non-2xx answer that DigiCertErrors can name becomes a failure value; anything
 * else, and any transport fault, is thrown. SendAsync adds a JSON read of an accepted reply into
 * the caller's wire type.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Enums;
using Renrelia.Hostpanel.Plugins.DigiCert.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Http;
using Microsoft.Extensions.Logging;
using PluginHttpFault = Hostpanel.Sdk.Plugins.Enums.PluginHttpFault;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure;

/// <summary>
/// The CertCentral V2 exchange, on the SDK's seams: <see cref="PluginHttp"/> owns the request and the bytes, the
/// endpoint signs the request, and this turns what came back into a value the service acts on and the
/// failures the catalogue recognises. No retry, no header the wire does not carry, no second copy of the HTTP rules.
/// </summary>
internal sealed class DigiCertSender(
    HttpClient http,
    DigiCertEndpoint endpoint,
    ILogger logger,
    DigiCertLimits limits,
    TimeProvider time)
{
    private const string JsonMediaType = "application/json";

    // A vendor's error code, never an arbitrary answer.
    private const int MaxCodeLength = 64;

    private readonly HttpClient _client = http;

    /// <summary>
    /// Built from the injected TimeProvider; the same instance both sends requests and reads their
    /// bodies.
    /// </summary>
    private readonly PluginHttp _http = new(time);

    private readonly DigiCertEndpoint _endpoint = endpoint;

    private readonly ILogger _logger = logger;

    private readonly DigiCertLimits _limits = limits;

    public async Task<DigiCertResult<TWire>> SendAsync<TWire>(DigiCertCall call, CancellationToken ct)
        where TWire : class
    {
        var answer = await ExchangeAsync(call, ct);
        // An accepted reply is parsed into TWire, and a body that is not that JSON throws rather
        // than becoming a failure; a refused call passes its failure on unchanged.
        return answer.Value is { } reply
            ? DigiCertResult<TWire>.Accept(Read<TWire>(call, reply))
            : DigiCertResult<TWire>.Fail(Unwrap(answer.Failure));
    }

    public Task<DigiCertResult<DigiCertReply>> SendForReplyAsync(DigiCertCall call, CancellationToken ct) =>
        ExchangeAsync(call, ct);

    /// <summary>
    /// ExchangeAsync either accepts a reply or fails with a value, so a missing failure means that
    /// contract was broken and is thrown rather than passed on.
    /// </summary>
    private static DigiCertFailure Unwrap(DigiCertFailure? failure) =>
        failure ?? throw new InvalidOperationException("An exchange without a reply carries a failure.");

    private static string? ReadErrorCode(string text)
    {
        try
        {
            var code = JsonSerializer
                .Deserialize<DigiCertErrorsWire>(text, DigiCertJson.Options)
                ?.Errors?.FirstOrDefault()?.Code;
            // Only a short code of lowercase ASCII letters, digits, underscores and bars is kept.
            // For example "invalid_order" passes, while "Invalid Order" or a 65-character string
            // yields null, so arbitrary answer text is never taken as a code.
            return code is { Length: > 0 and <= MaxCodeLength } && code.All(IsCodeCharacter) ? code : null;
        }
        catch (JsonException)
        {
            // A body that is not JSON, such as an HTML error page, simply has no code.
            return null;
        }
    }

    private static bool IsCodeCharacter(char character) =>
        char.IsAsciiLetterLower(character) || char.IsAsciiDigit(character) || character is '_' or '|';

    private static TWire Read<TWire>(DigiCertCall call, DigiCertReply reply)
        where TWire : class
    {
        try
        {
            // A body holding the JSON literal null deserializes to null and is reported as empty;
            // both failures carry the reply's status.
            return JsonSerializer.Deserialize<TWire>(reply.Text, DigiCertJson.Options)
                   ?? throw new DigiCertApiException(
                       DigiCertApiFailureKind.Unexpected,
                       call.Operation,
                       reply.Status,
                       "the answer is empty");
        }
        catch (JsonException)
        {
            throw new DigiCertApiException(
                DigiCertApiFailureKind.Unexpected,
                call.Operation,
                reply.Status,
                "the answer is not the expected JSON");
        }
    }

    /// <summary>
    /// Size and host faults become unexpected answers, with the status when one exists. Timeouts
    /// and unreachable hosts become their own kinds without a status, and an unlisted fault throws
    /// InvalidOperationException instead.
    /// </summary>
    private static DigiCertApiException Translate(DigiCertCall call, HttpStatusCode? status, PluginHttpException exception) =>
        exception.Fault switch
        {
            PluginHttpFault.BodyTooLarge => Unexpected(call, status, "the answer is larger than the plugin reads"),
            PluginHttpFault.UnexpectedHost => Unexpected(call, status, "the answer did not come from the API address"),
            PluginHttpFault.TimedOut => new DigiCertApiException(
                DigiCertApiFailureKind.TimedOut, call.Operation, "CertCentral did not answer within the deadline"),
            PluginHttpFault.Unreachable => new DigiCertApiException(
                DigiCertApiFailureKind.Unreachable, call.Operation, "CertCentral could not be reached"),
            _ => throw new InvalidOperationException("Unknown HTTP fault."),
        };

    // The status separates "DigiCert refused the call" from a response whose own body is wrong.
    private static DigiCertApiException Unexpected(DigiCertCall call, HttpStatusCode? status, string problem) =>
        status is { } value
            ? new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, value, problem)
            : new DigiCertApiException(DigiCertApiFailureKind.Unexpected, call.Operation, problem);

    private async Task<DigiCertResult<DigiCertReply>> ExchangeAsync(DigiCertCall call, CancellationToken ct)
    {
        using var request = BuildMessage(call);
        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(_client, request, _limits.Deadline, ct);
        }
        catch (PluginHttpException exception)
        {
            // No response exists yet, so the translated failure carries no status.
            throw Translate(call, null, exception);
        }

        // The response is disposed on every path, including the thrown ones.
        using (response)
        {
            try
            {
                // Checked before reading, so the body of a redirect or of a foreign host is never
                // read.
                RequireApiAnswer(call, response);
                // Reading is bounded by MaxBodyBytes and the same deadline, and an oversized body
                // surfaces as a PluginHttpException that is translated below.
                var bytes = await _http
                    .ReadBoundedAsync(response, _limits.MaxBodyBytes, _limits.Deadline, ct);
                // The body is decoded as UTF-8 regardless of any charset the response names.
                return Classify(call, response.StatusCode, Encoding.UTF8.GetString(bytes));
            }
            catch (PluginHttpException exception)
            {
                // Here the status is known, so size and host faults report it.
                throw Translate(call, response.StatusCode, exception);
            }
        }
    }

    // A redirect, or a final host outside the API address, is not an answer to this call.
    private void RequireApiAnswer(DigiCertCall call, HttpResponseMessage response)
    {
        // Any 3xx status reaching this point, for example 302, is refused with that status.
        if ((int)response.StatusCode is >= 300 and < 400)
        {
            throw new DigiCertApiException(
                DigiCertApiFailureKind.Unexpected,
                call.Operation,
                response.StatusCode,
                "CertCentral answered with a redirect");
        }

        PluginHttp.EnsureFinalHost(response, _endpoint.BaseAddress);
    }

    private DigiCertResult<DigiCertReply> Classify(DigiCertCall call, HttpStatusCode status, string text)
    {
        // Any 2xx is accepted, including a 204 with empty text. An empty body only fails later, if
        // SendAsync tries to parse it.
        if ((int)status is >= 200 and < 300)
        {
            return DigiCertResult<DigiCertReply>.Accept(new DigiCertReply(status, text));
        }

        // A refusal as CertCentral names it is a value the service decides on; one that cannot be named is thrown
        // as the failure kind its status implies.
        if (DigiCertErrors.Classify(status, ReadErrorCode(text)) is { } failure)
        {
            // The log names the operation, the numeric status and the classified code, never the
            // body.
            _logger.LogWarning(
                "DigiCert {Operation} answered HTTP {Status} with code {Code}.",
                call.Operation,
                (int)status,
                failure.Code);
            return DigiCertResult<DigiCertReply>.Fail(failure);
        }

        // A refusal without a nameable code, for example a 500 with a non-JSON body, is thrown
        // with the kind KindOf derives from its status.
        throw new DigiCertApiException(DigiCertErrors.KindOf(status), call.Operation, status, "unexpected answer");
    }

    private HttpRequestMessage BuildMessage(DigiCertCall call)
    {
        // The path is resolved against the endpoint with no query parameters. The request is then
        // signed before the Accept header and the content are added.
        var request = new HttpRequestMessage(call.Method, _endpoint.Resolve(call.Path, []));
        _endpoint.Sign(request);
        // GetText calls leave out the Accept header, and the answer is read as text either way.
        if (call.ExpectsJson)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        }

        if (call.Body is not null)
        {
            // The already serialized body is sent as UTF-8 JSON.
            request.Content = new StringContent(call.Body, Encoding.UTF8, JsonMediaType);
        }

        return request;
    }
}
