/*
 * Maps the JSON response that lists the orders sharing an alternative order id, reading only each
 * order's numeric order_id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.DigiCert.Infrastructure.Dtos;

/// <summary>DigiCert order/alternate/{alternative_order_id} response.</summary>
internal sealed record DigiCertAlternateOrdersWire(
    [property: JsonPropertyName("orders")] IReadOnlyList<DigiCertAlternateOrderWire> Orders);

internal sealed record DigiCertAlternateOrderWire([property: JsonPropertyName("order_id")] long OrderId);
