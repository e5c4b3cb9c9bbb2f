// Stand-in for DigiCert's CertCentral REST API: the routes the plug-in calls, with its state kept in memory.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using CertCentral;

var builder = WebApplication.CreateBuilder(args);
var key = builder.Configuration["key"] ?? throw new InvalidOperationException("Start with --key <key>.");
var tls = StandInCa.TlsCertificate("www.digicert.com");
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = tls));
var app = builder.Build();

var wire = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
var catalog = JsonSerializer.Deserialize<Catalog>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.json")), wire)!.Products;
var ca = new StandInCa();
var orders = new List<Order>();
var nextCertificateId = 500001L;
string[] dcvMethods = ["email", "http-token", "dns-cname-token", "dns-txt-token"];
string[] inFlight = ["pending", "needs_approval", "processing", "waiting_pickup"];

// Every route checks the key, and a refusal carries a code.
app.Use(async (context, next) =>
{
    if (context.Request.Headers["X-DC-DEVKEY"] != key)
    {
        await Error(401, "invalid_api_key", "The API key is missing or wrong.").ExecuteAsync(context);
        return;
    }

    await next(context);
});

var api = app.MapGroup("/services/v2");
// Answers the same fixed user for any accepted key, where CertCentral returns the details of the
// user the key belongs to.
api.MapGet("user/me", () => Results.Json(new { id = 1, username = "stand-in", account_id = 1 }));
api.MapGet("product", () => Results.Json(new
{
    products = catalog.Select(product => new { product.NameId, product.Name, product.GroupName }),
}, wire));
api.MapGet("product/pricing", () => Results.Json(new
{
    standard_prices = catalog.Select(product => new { product.NameId, product.Prices }),
}, wire));
api.MapGet("product/{nameId}", (string nameId) => ProductOf(nameId) is { } found
    ? Results.Json(found with { Prices = null }, wire)
    : Error(404, "not_found|product", "No such product."));

api.MapPost("order/certificate/{nameId}", (string nameId, JsonObject body) =>
{
    if (ProductOf(nameId) is not { } product)
    {
        return Error(404, "not_found|product", "No such product.");
    }

    var years = (int?)body["order_validity"]?["years"] ?? 0;
    if (!product.AllowedOrderValidityYears.Contains(years))
    {
        return Error(400, "invalid_order_validity", "The product is not sold on that term.");
    }

    if (ReadCertificate(body) is not var (names, csr))
    {
        return Error(400, "csr_malformed", "The CSR is not a PKCS#10 request.");
    }

    var method = (string?)body["dcv_method"];
    if (method is null || !dcvMethods.Contains(method))
    {
        return Error(400, "invalid_dns_method", "Unknown validation method.");
    }

    lock (orders)
    {
        var renewalOf = (long?)body["renewal_of_order_id"];
        if (renewalOf is not null && orders.All(order => order.Id != renewalOf))
        {
            return Error(404, "not_found", "The order to renew does not exist.");
        }

        var order = new Order(100001 + orders.Count, nameId, years, (string?)body["alternative_order_id"])
        {
            Names = names, Csr = csr, DcvMethod = method,
        };
        orders.Add(order);
        return Results.Json(new { id = order.Id }, statusCode: 201);
    }
});

api.MapGet("order/alternate/{alternativeOrderId}", (string alternativeOrderId) =>
{
    lock (orders)
    {
        var found = orders.Where(order => order.AlternativeOrderId == alternativeOrderId)
            .Select(order => new { order_id = order.Id }).ToList();
        return found.Count == 0 ? NotFound() : Results.Json(new { orders = found });
    }
});

api.MapGet("order/certificate/{id:long}", (long id) => OnOrder(id, order => Results.Json(new
{
    id = order.Id,
    status = order.Status,
    product = new { name_id = order.Product },
    certificate = new { id = order.CertificateId, common_name = order.Names[0], dns_names = order.Names },
})));

api.MapGet("order/certificate/{id:long}/validation", (long id) => OnOrder(id, order => Results.Json(new
{
    order_dcv_method = order.DcvMethod,
    dns_name_validations = order.Names.GroupBy(BaseDomain).Select(group => new
    {
        status = order.Validated ? "approved" : "pending",
        method = order.DcvMethod,
        dns_names = group.ToList(),
        base_domain = group.Key,
    }),
})));

api.MapPut("order/certificate/{id:long}/dcv-random-value",
    (long id) => OnOrder(id, order => Results.Json(new { dcv_random_value = order.RandomValue })));

api.MapPut("order/certificate/{id:long}/status", (long id, JsonObject body) => OnOrder(id, order =>
{
    if ((string?)body["status"] != "canceled")
    {
        return Error(400, "invalid_status", "Only a cancellation can be asked for.");
    }

    if (!inFlight.Contains(order.Status))
    {
        return Error(400, "order_not_pending", "Only an order in flight can be canceled.");
    }

    order.Status = "canceled";
    return Results.NoContent();
}));

api.MapPost("order/certificate/{id:long}/reissue", (long id, JsonObject body) => OnOrder(id, order =>
{
    if (order.Status != "issued")
    {
        return Error(400, "order_not_issued", "Only an issued order can be reissued.");
    }

    if (ReadCertificate(body) is not var (names, csr))
    {
        return Error(400, "csr_malformed", "The CSR is not a PKCS#10 request.");
    }

    var method = (string?)body["dcv_method"] ?? order.DcvMethod;
    if (!dcvMethods.Contains(method))
    {
        return Error(400, "invalid_dns_method", "Unknown validation method.");
    }

    (order.Names, order.Csr, order.DcvMethod) = (names, csr, method);
    order.Status = "reissue_pending";
    order.Validated = false;
    return Results.Json(new { id = order.Id }, statusCode: 201);
}));

api.MapPut("certificate/{certificateId:long}/revoke", (long certificateId) => OnCertificate(certificateId, order =>
{
    if (order.Status != "issued")
    {
        return Error(400, "certificate_not_issued", "Only an issued certificate can be revoked.");
    }

    order.RevokeRequested = true;
    return Results.Json(new { id = order.Id, status = "pending", type = "revoke" }, statusCode: 201);
}));

api.MapGet("certificate/{certificateId:long}/download/format/pem_noroot", (long certificateId) =>
    OnCertificate(certificateId, order => order.Status == "issued"
        ? Results.Text(order.Pem, "application/x-pem-file")
        : NotFound()));

// What DigiCert's staff do: validate and issue a waiting order, or approve a filed revocation.
app.MapPost("/stand-in/order/{id:long}/approve", (long id) => OnOrder(id, order =>
{
    // Issues at once without checking any validation token or record, whereas CertCentral issues
    // only after domain validation succeeds.
    if (order.Status is "pending" or "reissue_pending")
    {
        var request = CertificateRequest.LoadSigningRequest(order.Csr, HashAlgorithmName.SHA256);
        order.Pem = ca.Issue(request, order.Names, order.Years);
        order.CertificateId = nextCertificateId++;
        (order.Status, order.Validated, order.RevokeRequested) = ("issued", true, false);
    }
    else if (order.Status == "issued" && order.RevokeRequested)
    {
        order.Status = "revoked";
    }
    else
    {
        return Error(400, "nothing_to_approve", "The order waits on nothing.");
    }

    return Results.Json(new { id = order.Id, status = order.Status, certificate_id = order.CertificateId });
}));

app.Run();

IResult Error(int status, string code, string message) =>
    Results.Json(new { errors = new[] { new { code, message } } }, statusCode: status);

Product? ProductOf(string nameId) => catalog.FirstOrDefault(product => product.NameId == nameId);

IResult NotFound() => Error(404, "not_found", "No such order or certificate.");

IResult OnOrder(long id, Func<Order, IResult> run)
{
    lock (orders)
    {
        return orders.FirstOrDefault(order => order.Id == id) is { } order ? run(order) : NotFound();
    }
}

IResult OnCertificate(long certificateId, Func<Order, IResult> run)
{
    lock (orders)
    {
        return orders.FirstOrDefault(order => order.CertificateId == certificateId) is { } order
            ? run(order)
            : NotFound();
    }
}

// The names and the DER request of an order body, or null when the CSR is not a PKCS#10 request.
(List<string> Names, byte[] Csr)? ReadCertificate(JsonObject body)
{
    var certificate = body["certificate"];
    var commonName = (string?)certificate?["common_name"];
    var csr = (string?)certificate?["csr"] ?? string.Empty;
    const string header = "-----BEGIN CERTIFICATE REQUEST-----", footer = "-----END CERTIFICATE REQUEST-----";
    var start = csr.IndexOf(header, StringComparison.Ordinal);
    var end = csr.IndexOf(footer, StringComparison.Ordinal);
    if (commonName is null || start < 0 || end < start)
    {
        return null;
    }

    try
    {
        var der = Convert.FromBase64String(csr[(start + header.Length)..end]);
        CertificateRequest.LoadSigningRequest(der, HashAlgorithmName.SHA256);
        var names = new List<string> { commonName };
        names.AddRange(certificate!["dns_names"]?.AsArray().Select(name => (string)name!).Except(names) ?? []);
        return (names, der);
    }
    catch (Exception exception) when (exception is FormatException or CryptographicException)
    {
        return null;
    }
}

// The registrable domain a name falls under, taken as its last two labels.
static string BaseDomain(string name) => string.Join('.', name.TrimStart('*', '.').Split('.').TakeLast(2));

namespace CertCentral
{
    internal sealed record Price(int Lifetime, decimal Cost, string Currency);

    internal sealed record Product(string NameId, string Name, string GroupName, string ValidationType,
        int[] AllowedOrderValidityYears, bool AdditionalDnsNamesAllowed, bool AllowedWildcards, Price[]? Prices);

    internal sealed record Catalog(Product[] Products);

    /// <summary>One order as the stand-in keeps it.</summary>
    internal sealed class Order(long id, string product, int years, string? alternativeOrderId)
    {
        public long Id { get; } = id;
        public string Product { get; } = product;
        public int Years { get; } = years;
        public string? AlternativeOrderId { get; } = alternativeOrderId;
        public string RandomValue { get; } = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        public string Status { get; set; } = "pending";
        public required List<string> Names { get; set; }
        public required byte[] Csr { get; set; }
        public required string DcvMethod { get; set; }
        public bool Validated { get; set; }
        public bool RevokeRequested { get; set; }
        public long? CertificateId { get; set; }
        public string Pem { get; set; } = string.Empty;
    }
}
