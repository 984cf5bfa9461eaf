// Stand-in for Paddle's API (Paddle Billing's REST API), which can't be reached from here and, as
// a billing service, is not rebuilt: it answers the requests that the plugin's PaddleApiClient sends,
// in Paddle's JSON shapes, from what it keeps in memory. It answers unpaid: only Pay makes a
// transaction paid, and only a test calls it.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace PaddleApi;

/// <summary>
///     Paddle's sandbox API for one merchant account, as the message handler of an HttpClient.
///     Customers, transactions and refunds are kept in memory; request bodies are read for real,
///     so a field that is misnamed or left out fails the request with 400.
/// </summary>
/// <param name="apiKey">The account's API key: any other bearer key is refused with 403.</param>
public sealed class PaddleApiStandIn(string apiKey) : HttpMessageHandler
{
    private const string SandboxHost = "sandbox-api.paddle.com";

    private static readonly string[] TaxCategories =
    [
        "standard", "digital-goods", "saas", "website-hosting", "professional-services",
        "software-programming-services", "implementation-services", "training-services", "ebooks",
    ];

    private readonly Dictionary<string, JsonObject> _customers = [];
    private readonly Dictionary<string, JsonObject> _transactions = [];
    private readonly List<JsonObject> _adjustments = [];
    private readonly Lock _gate = new();

    /// <summary>The customer pays a ready transaction: it is completed with one captured payment.</summary>
    public void Pay(string transactionId)
    {
        lock (_gate)
        {
            var transaction = Transaction(transactionId);
            if ((string?)transaction["status"] != "ready")
            {
                throw new InvalidOperationException($"Transaction {transactionId} is not ready to be paid.");
            }

            // Pay goes straight to completed; Paddle first marks a paid transaction paid and moves
            // it to completed only once it has processed it.
            transaction["status"] = "completed";
            ((JsonArray)transaction["payments"]!).Add(Attempt("captured", null));
        }
    }

    /// <summary>A payment attempt fails with Paddle's error code; the status stays as it is.</summary>
    public void Decline(string transactionId, string errorCode)
    {
        lock (_gate)
        {
            ((JsonArray)Transaction(transactionId)["payments"]!).Add(Attempt("error", errorCode));
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var uri = request.RequestUri!;
        // Any host but the sandbox one fails here as a name that does not resolve, including
        // api.paddle.com, which Paddle does serve for live keys; Live mode can therefore only end
        // in a transport failure.
        if (!uri.IsAbsoluteUri || uri.Host != SandboxHost)
        {
            throw new HttpRequestException(HttpRequestError.NameResolutionError, $"No such host is known. ({uri})");
        }

        if (request.Headers.Authorization is not { Scheme: "Bearer" } authorization || authorization.Parameter != apiKey)
        {
            return Reply(HttpStatusCode.Forbidden, ErrorBody("forbidden", "The API key is not valid for this account."));
        }

        JsonObject? body = null;
        if (request.Content is not null)
        {
            try
            {
                body = JsonNode.Parse(await request.Content.ReadAsStringAsync(ct)) as JsonObject;
            }
            catch (JsonException)
            {
            }

            if (body is null)
            {
                return Reply(HttpStatusCode.BadRequest, ErrorBody("bad_request", "The body is not a JSON object."));
            }
        }

        var query = HttpUtility.ParseQueryString(uri.Query);
        lock (_gate)
        {
            try
            {
                return (request.Method.Method, uri.AbsolutePath.Trim('/').Split('/')) switch
                {
                    ("GET", ["customers"]) => List(_customers.Values.Where(c => query["email"] is not { } email || HasEmail(c, email)), query),
                    ("POST", ["customers"]) => CreateCustomer(body!),
                    ("POST", ["transactions"]) => CreateTransaction(body!),
                    ("GET", ["transactions", var id]) => Entity(Transaction(id)),
                    ("PATCH", ["transactions", var id]) => CancelTransaction(Transaction(id), body!),
                    ("GET", ["adjustments"]) => List(_adjustments.Where(a =>
                        (query["transaction_id"] is not { } transactionId || (string?)a["transaction_id"] == transactionId)
                        && (query["action"] is not { } action || (string?)a["action"] == action)), query),
                    ("POST", ["adjustments"]) => CreateRefund(body!),
                    _ => Reply(HttpStatusCode.NotFound, ErrorBody("not_found", "No such endpoint.")),
                };
            }
            catch (Refusal refusal)
            {
                return Reply(refusal.Status, ErrorBody(refusal.Code, refusal.Message));
            }
        }
    }

    private HttpResponseMessage CreateCustomer(JsonObject body)
    {
        var email = Text(body, "email");
        if (!email.Contains('@'))
        {
            throw BadRequest("email is not an email address.");
        }

        if (_customers.Values.Any(c => HasEmail(c, email)))
        {
            throw new Refusal(HttpStatusCode.Conflict, "customer_already_exists", "A customer with this email exists.");
        }

        var customer = new JsonObject { ["id"] = NewId("ctm_"), ["email"] = email, ["status"] = "active" };
        _customers.Add((string)customer["id"]!, customer);
        return Entity(customer, HttpStatusCode.Created);
    }

    private HttpResponseMessage CreateTransaction(JsonObject body)
    {
        var currency = Text(body, "currency_code");
        var customerId = (string?)body["customer_id"];
        if (customerId is not null && !_customers.ContainsKey(customerId))
        {
            throw BadRequest("customer_id names no customer.");
        }

        var lines = new JsonArray();
        long total = 0;
        // Each item must carry an inline price here; Paddle also takes items that name a catalog
        // price by price_id, which this handler refuses with 400.
        foreach (var item in Items(body))
        {
            var quantity = item["quantity"] is JsonValue value && value.TryGetValue<int>(out var count) && count > 0
                ? count
                : throw BadRequest("items[].quantity must be a positive whole number.");
            var price = Child(item, "price");
            Text(price, "description");
            Text(price, "name");
            var unitPrice = Child(price, "unit_price");
            if (Text(unitPrice, "currency_code") != currency)
            {
                throw BadRequest("unit_price.currency_code must be the transaction's currency_code.");
            }

            if (!TaxCategories.Contains(Text(Child(price, "product"), "tax_category")))
            {
                throw BadRequest("product.tax_category is not a tax category.");
            }

            var lineTotal = Amount(unitPrice) * quantity;
            total += lineTotal;
            lines.Add(new JsonObject
            {
                ["id"] = NewId("txnitm_"), ["quantity"] = quantity, ["price"] = price.DeepClone(),
                ["totals"] = new JsonObject { ["total"] = Minor(lineTotal) },
            });
        }

        var id = NewId("txn_");
        // The transaction is ready at once and its totals hold only total, with no tax; Paddle
        // computes tax and keeps a transaction that lacks a customer and an address as draft.
        var transaction = new JsonObject
        {
            ["id"] = id, ["status"] = "ready", ["customer_id"] = customerId, ["currency_code"] = currency,
            ["details"] = new JsonObject { ["totals"] = Totals(total, currency), ["line_items"] = lines },
            ["checkout"] = new JsonObject { ["url"] = "https://localhost/pay?_ptxn=" + id },
            ["payments"] = new JsonArray(),
        };
        _transactions.Add(id, transaction);
        return Entity(transaction, HttpStatusCode.Created);
    }

    /// <summary>Only a cancel is taken, and only a draft or ready transaction is canceled by it.</summary>
    private static HttpResponseMessage CancelTransaction(JsonObject transaction, JsonObject body)
    {
        if (Text(body, "status") != "canceled")
        {
            throw BadRequest("status can only be set to canceled.");
        }

        if ((string?)transaction["status"] is "draft" or "ready")
        {
            transaction["status"] = "canceled";
        }

        return Entity(transaction);
    }

    /// <summary>Opens a refund of a paid transaction's own lines, pending approval.</summary>
    private HttpResponseMessage CreateRefund(JsonObject body)
    {
        if (Text(body, "action") != "refund")
        {
            throw BadRequest("action must be refund.");
        }

        var transaction = Transaction(Text(body, "transaction_id"));
        var reason = Text(body, "reason");
        var type = Text(body, "type");
        if ((string?)transaction["status"] is not ("paid" or "completed"))
        {
            throw BadRequest("Only a paid transaction can be refunded.");
        }

        var lines = ((JsonArray)transaction["details"]!["line_items"]!).Select(line => line!.AsObject()).ToList();
        long total = 0;
        foreach (var item in Items(body))
        {
            var line = lines.FirstOrDefault(l => (string?)l["id"] == Text(item, "item_id"))
                       ?? throw BadRequest("items[].item_id is not a line item of the transaction.");
            total += Text(item, "type") switch
            {
                "partial" => Amount(item),
                "full" => long.Parse((string)line["totals"]!["total"]!, CultureInfo.InvariantCulture),
                _ => throw BadRequest("items[].type must be partial or full."),
            };
        }

        var adjustment = new JsonObject
        {
            ["id"] = NewId("adj_"), ["action"] = "refund", ["transaction_id"] = transaction["id"]!.DeepClone(),
            ["reason"] = reason, ["type"] = type, ["status"] = "pending_approval", ["items"] = body["items"]!.DeepClone(),
            ["totals"] = Totals(total, (string)transaction["currency_code"]!),
            ["created_at"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
        };
        _adjustments.Add(adjustment);
        return Entity(adjustment, HttpStatusCode.Created);
    }

    /// <summary>The one rule by which an address finds a customer, and two customers clash.</summary>
    private static bool HasEmail(JsonObject customer, string email)
        => string.Equals((string?)customer["email"], email, StringComparison.OrdinalIgnoreCase);

    private JsonObject Transaction(string id)
        => _transactions.TryGetValue(id, out var transaction)
            ? transaction
            : throw new Refusal(HttpStatusCode.NotFound, "entity_not_found", $"Entity {id} not found.");

    private static IEnumerable<JsonObject> Items(JsonObject body)
        => body["items"] is JsonArray { Count: > 0 } items && items.All(i => i is JsonObject)
            ? items.Select(i => i!.AsObject()).ToList()
            : throw BadRequest("items must be a list of objects.");

    private static JsonObject Child(JsonObject parent, string name)
        => parent[name] as JsonObject ?? throw BadRequest(name + " is required.");

    private static string Text(JsonObject parent, string name)
        => parent[name] is JsonValue value && value.TryGetValue<string>(out var text) && text.Length > 0
            ? text
            : throw BadRequest(name + " is required.");

    /// <summary>A positive amount in minor units, as the digits Paddle takes.</summary>
    private static long Amount(JsonObject parent)
        => long.TryParse(Text(parent, "amount"), NumberStyles.None, CultureInfo.InvariantCulture, out var amount) && amount > 0
            ? amount
            : throw BadRequest("amount must be a positive amount in minor units.");

    private static string Minor(long amount) => amount.ToString(CultureInfo.InvariantCulture);

    private static JsonObject Totals(long total, string currency)
        => new() { ["total"] = Minor(total), ["currency_code"] = currency };

    private static JsonObject Attempt(string status, string? errorCode) => new()
    {
        ["payment_attempt_id"] = Guid.NewGuid().ToString(), ["status"] = status, ["error_code"] = errorCode,
        ["created_at"] = DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture),
    };

    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..26];

    private static HttpResponseMessage Entity(JsonObject entity, HttpStatusCode status = HttpStatusCode.OK)
        => Reply(status, new JsonObject { ["data"] = entity.DeepClone(), ["meta"] = Meta() });

    /// <summary>One page of a list, per_page long (50 by default).</summary>
    private static HttpResponseMessage List(IEnumerable<JsonObject> entities, System.Collections.Specialized.NameValueCollection query)
    {
        // The after cursor that Paddle takes for the next page is ignored, so only the first page
        // of any list can be read.
        var perPage = int.TryParse(query["per_page"], out var size) && size > 0 ? size : 50;
        var all = entities.ToList();
        var meta = Meta();
        meta["pagination"] = new JsonObject { ["per_page"] = perPage, ["has_more"] = all.Count > perPage, ["estimated_total"] = all.Count };
        return Reply(HttpStatusCode.OK, new JsonObject
        {
            ["data"] = new JsonArray(all.Take(perPage).Select(e => (JsonNode)e.DeepClone()).ToArray()), ["meta"] = meta,
        });
    }

    private static JsonObject Meta() => new() { ["request_id"] = Guid.NewGuid().ToString() };

    private static JsonObject ErrorBody(string code, string detail) => new()
    {
        ["error"] = new JsonObject { ["type"] = "request_error", ["code"] = code, ["detail"] = detail },
        ["meta"] = Meta(),
    };

    private static HttpResponseMessage Reply(HttpStatusCode status, JsonObject body)
        => new(status) { Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json") };

    private static Refusal BadRequest(string detail) => new(HttpStatusCode.BadRequest, "bad_request", detail);

    /// <summary>A request that Paddle answers with an error.</summary>
    private sealed class Refusal(HttpStatusCode status, string code, string detail) : Exception(detail)
    {
        public HttpStatusCode Status { get; } = status;

        public string Code { get; } = code;
    }
}
