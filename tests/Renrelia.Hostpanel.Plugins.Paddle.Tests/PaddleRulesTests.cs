/*
 * Checks the rules the Paddle payment jobs depend on, each one tested directly against the piece
 * that enforces it. The pieces are the gateway, the API client, webhook signature checks, the
 * event reader, the status mapper and the refund ledger. Gateway cases run through Plugin. Plugin
 * wires the gateway over HTTP to PaddleApiStandIn with a fixed clock. A case swaps in
 * CannedHandler when it needs one exact reply that PaddleApiStandIn cannot give. Every case also
 * pairs a refused input with an accepted one, so a refusal cannot come from a broken setup.
 */
using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Paddle.Application;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Json;
using PaddleFailureKind = Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums.PaddleFailureKind;

namespace Renrelia.Hostpanel.Plugins.Paddle.Tests;

/// <summary>The rules the jobs rest on, where a fault would slip past the job tests.</summary>
public sealed class PaddleRulesTests
{
    /// <summary>
    /// Shorthand so that every call in these tests runs without cancellation.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// The base payment request. Cases change it with a with-expression, as the currency case does,
    /// instead of building a new one.
    /// </summary>
    private static readonly PaymentInstruction Instruction = new(1999, null, "Hosting", null);

    [Fact]
    public async Task ACheckoutAddressThatDoesNotOpenTheTransactionIsRefused()
    {
        // The transaction id in the reply is txn_a, but the checkout URL's _ptxn names txn_b, so
        // the gateway must refuse to hand out that link.
        var plugin = new Plugin(new CannedHandler(HttpStatusCode.Created, """
            {"data":{"id":"txn_a","status":"ready","checkout":{"url":"https://localhost/pay?_ptxn=txn_b"}},"meta":{"request_id":"r"}}
            """));

        await Assert.ThrowsAsync<InvalidOperationException>(() => plugin.Gateway.CreatePaymentAsync(Instruction, None));
        // The percent-encoded txn%5Fa decodes to txn_a, and the earlier a=1 parameter is ignored,
        // so this address counts as opening the transaction.
        Assert.True(PaddleCheckoutUrls.Opens("https://pay.example.com/?a=1&_ptxn=txn%5Fa", "txn_a"));
        // Plain http is refused, and so is an address with user info, even though the _ptxn value
        // matches.
        Assert.False(PaddleCheckoutUrls.Opens("http://pay.example.com/?_ptxn=txn_a", "txn_a"));
        Assert.False(PaddleCheckoutUrls.Opens("https://user@pay.example.com/?_ptxn=txn_a", "txn_a"));
    }

    [Fact]
    public async Task SettingsThatCannotBeUsedAreRefusedBeforePaddleIsAsked()
    {
        // Bad settings come back as an Error health with a message and are not thrown, so the
        // status check reports them.
        var badMode = await new Plugin(settings: ("mode", "test")).Gateway.GetStatusAsync(None);
        // A key that is only whitespace counts as missing.
        var noKey = await new Plugin(settings: ("api_key", " ")).Gateway.GetStatusAsync(None);

        Assert.Equal(new(PluginHealth.Error, "Paddle: the 'mode' setting must be 'sandbox' or 'live'."), badMode);
        Assert.Equal(new(PluginHealth.Error, "Paddle: 'api_key' setting is required."), noKey);
        // An unknown tax category throws when a payment is created. The website-hosting case below
        // shows the same call succeeding once the category is valid.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new Plugin(settings: ("tax_category", "food"))
            .Gateway.CreatePaymentAsync(Instruction, None));
        // The code 999 is not accepted as a currency and fails as an argument error.
        await Assert.ThrowsAsync<ArgumentException>(() => new Plugin().Gateway.CreatePaymentAsync(
            Instruction with { Currency = "999" }, None));
        // A refund amount of zero is out of range.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new Plugin().Gateway.RefundAsync(
            new RefundInstruction("txn_a", "rf_1", 0), None));
        // This case succeeds, so the throws above come from the settings and not from the handler
        // or the instruction.
        Assert.StartsWith("txn_", (await new Plugin(settings: ("tax_category", "website-hosting"))
            .Gateway.CreatePaymentAsync(Instruction, None)).GatewayOrderId);
    }

    [Fact]
    public async Task EachFailureOfACallIsRaisedWithItsKind()
    {
        // Builds a bare API client on a handler that gives one fixed reply, so each failure path
        // is reached without the gateway.
        static PaddleApiClient Client(HttpStatusCode status, string json) => new(
            new HttpClient(new CannedHandler(status, json)), new PluginHttp(TimeProvider.System),
            new PaddleClientOptions(PaddleMode.Sandbox, Plugin.Key), NullLogger.Instance);
        const string completed = """{"data":{"id":"txn_a","status":"completed"}}""";

        // The transaction has an id but no status, so the answer cannot be read.
        var unreadable = await Assert.ThrowsAsync<PaddleApiException>(
            () => Client(HttpStatusCode.OK, """{"data":{"id":"txn_a"}}""").GetTransactionAsync("txn_a", None));
        // has_more true means the page is not the whole list, so the refund list is rejected as
        // incomplete.
        var incomplete = await Assert.ThrowsAsync<PaddleApiException>(
            () => Client(HttpStatusCode.OK, """{"data":[],"meta":{"request_id":"r","pagination":{"has_more":true}}}""")
                .ListRefundsAsync("txn_a", None));
        // A cancel call answered with a completed transaction fails as NotCanceled.
        var notCanceled = await Assert.ThrowsAsync<PaddleApiException>(
            () => Client(HttpStatusCode.OK, completed).CancelTransactionAsync("txn_a", None));
        // A 409 with an error body keeps the HTTP status and Paddle's error code as separate
        // fields.
        var refused = await Assert.ThrowsAsync<PaddleApiException>(
            () => Client(HttpStatusCode.Conflict, """{"error":{"type":"request_error","code":"customer_already_exists"},"meta":{"request_id":"r"}}""")
                .CreateCustomerAsync("ada@example.com", None));

        Assert.Equal(PaddleFailureKind.UnreadableAnswer, unreadable.Kind);
        Assert.Equal(PaddleFailureKind.IncompleteRefundList, incomplete.Kind);
        Assert.Equal(PaddleFailureKind.NotCanceled, notCanceled.Kind);
        Assert.Equal((PaddleFailureKind.Refused, 409, "customer_already_exists"),
            (refused.Kind, refused.HttpStatus, refused.ErrorCode));
        // The message joins the operation, kind, status and code into one line.
        Assert.Equal("Paddle create customer failed: Refused (HTTP 409, customer_already_exists)", refused.Message);
    }

    [Fact]
    public void ASignatureMustBeFreshAndAnyOfItsCandidatesMayMatch()
    {
        var body = Encoding.UTF8.GetBytes("{}");
        var now = Plugin.Now.ToUnixTimeSeconds();
        // Builds a header of ts=seconds followed by one h1 entry per secret. Each entry is
        // Plugin.Sign over that timestamp and the body.
        string Header(long seconds, params string[] secrets)
            => $"ts={seconds}" + string.Concat(secrets.Select(s => ";h1=" + Plugin.Sign(seconds.ToString(), body, s)));

        // The first h1 is signed with a wrong secret. A later matching candidate is enough.
        Assert.True(PaddleWebhookSignature.IsValid(Header(now, "old", Plugin.Secret), body, Plugin.Secret, Plugin.Now));
        // A timestamp 300 seconds ahead of the clock is still accepted.
        Assert.True(PaddleWebhookSignature.IsValid(Header(now + 300, Plugin.Secret), body, Plugin.Secret, Plugin.Now));
        // A timestamp 301 seconds behind the clock is refused as stale.
        Assert.False(PaddleWebhookSignature.IsValid(Header(now - 301, Plugin.Secret), body, Plugin.Secret, Plugin.Now));
        // A whitespace secret fails even against a header signed with the real secret.
        Assert.False(PaddleWebhookSignature.IsValid(Header(now, Plugin.Secret), body, " ", Plugin.Now));
    }

    /// <summary>
    /// A null type in a row means Read must return null. That covers customer.created, a body with
    /// no event_type, and data with no id.
    /// </summary>
    [Theory]
    [InlineData("""{"event_type":"transaction.paid","data":{"id":"txn_1"}}""", PaddleEventType.TransactionPaid, "txn_1", null)]
    [InlineData("""{"event_type":"transaction.updated","data":{"id":"txn_1"}}""", PaddleEventType.Unknown, "txn_1", null)]
    [InlineData("""{"event_type":"adjustment.updated","data":{"id":"adj_1","transaction_id":"txn_1","status":"rejected"}}""",
        PaddleEventType.AdjustmentUpdated, "txn_1", PaddleAdjustmentStatus.Rejected)]
    [InlineData("""{"event_type":"customer.created","data":{"id":"ctm_1"}}""", null, null, null)]
    [InlineData("""{"data":{"id":"txn_1"}}""", null, null, null)]
    [InlineData("""{"event_type":"transaction.paid","data":{}}""", null, null, null)]
    internal void TheEventReaderNamesTheTransactionOfEachEventShape(
        string body, PaddleEventType? type, string? orderId, PaddleAdjustmentStatus? adjustmentStatus)
    {
        var read = new PaddleEventReader().Read(Encoding.UTF8.GetBytes(body));

        Assert.Equal(type is null ? null : new PaddleWebhookEvent(type.Value, orderId, adjustmentStatus), read);
    }

    [Fact]
    public void APaidAnswerIsOnlyBelievedForTheTransactionAskedAbout()
    {
        // Here the Total field holds 1999.
        var paid = new PaddleTransaction("txn_a", "paid", "EUR", "1999", null, "txnitm_1");

        // A paid answer for txn_a, checked against txn_b, stays Pending and is flagged unusable.
        var other = PaddleTransactionStatusMapper.Map(paid, "txn_b");
        // A total of "0" also makes the paid answer unusable.
        var free = PaddleTransactionStatusMapper.Map(paid with { Total = "0" }, "txn_a");

        Assert.Equal((GatewayPaymentState.Pending, true), (other.Status.State, other.PaidAnswerUnusable));
        Assert.Equal((GatewayPaymentState.Pending, true), (free.Status.State, free.PaidAnswerUnusable));
        Assert.Equal(GatewayPaymentState.Paid, PaddleTransactionStatusMapper.Map(paid, "txn_a").Status.State);
    }

    [Fact]
    public void AnEarlierRefundIsTheLatestCountedOneWithTheSameReference()
    {
        // Adjustments are tied to a refund reference only through the reason text built from it.
        var reason = PaddleRefundLedger.ReasonFor("rf_1");
        var rejected = new PaddleAdjustment("adj_1", "rejected", "500", reason);
        var first = new PaddleAdjustment("adj_2", "approved", "500", reason);
        var second = new PaddleAdjustment("adj_3", "pending_approval", "500", reason);
        var other = new PaddleAdjustment("adj_4", "approved", "500", PaddleRefundLedger.ReasonFor("rf_2"));

        // A rejected adjustment does not count, and one for rf_2 never matches, so nothing is
        // found.
        Assert.Null(PaddleRefundLedger.FindEarlier([rejected, other], "rf_1"));
        // Of the two counted rf_1 adjustments, the later one in the list is returned, even though
        // it is still pending approval.
        Assert.Equal(second, PaddleRefundLedger.FindEarlier([rejected, first, second, other], "rf_1"));
    }
}
