/*
 * Each test builds a fresh Plugin, so no test sees another's customers or transactions. Each calls
 * plugin.Gateway the way the panel would. Payments are moved along with plugin.Paddle's Pay and
 * Decline between gateway calls. The results are checked against what plugin.Http and
 * plugin.ListAsync read back from the same in-memory account. PayAsync fixes the amount at 1999
 * minor units, so totals in later assertions come from it.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Paddle.Tests;

/// <summary>One test a job of the gateway, as the panel calls it.</summary>
public sealed class PaddlePaymentGatewayTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// A null currency leaves the choice to the gateway's settings; a test passes a numeric code
    /// such as "826" to pick one.
    /// </summary>
    private static Task<PaymentSession> PayAsync(Plugin plugin, string? email = null, string? currency = null)
        => plugin.Gateway.CreatePaymentAsync(new PaymentInstruction(1999, currency, "Hosting, one month", email), None);

    [Fact]
    public async Task CreatePaymentTiesOneCustomerToEachAddressAndOpensTheCheckout()
    {
        var plugin = new Plugin();

        // The padded address and the plain one must end up as one customer. Addresses in the
        // account match exactly apart from case, so the second payment has to find the customer
        // that the first one made.
        var first = await PayAsync(plugin, " ada@example.com ");
        var second = await PayAsync(plugin, "ada@example.com");

        Assert.StartsWith("txn_", first.GatewayOrderId);
        Assert.Equal("https://localhost/pay?_ptxn=" + first.GatewayOrderId, first.RedirectUrl);
        // %40 is the escaped '@', the same form the client sends when it looks a customer up.
        var customers = await plugin.ListAsync("customers?email=ada%40example.com");
        var customerId = (string?)Assert.Single(customers)!["id"];
        foreach (var session in new[] { first, second })
        {
            var transaction = (await plugin.Http.GetFromJsonAsync<JsonObject>(
                "transactions/" + session.GatewayOrderId))!["data"]!;
            Assert.Equal(customerId, (string?)transaction["customer_id"]);
            // Neither payment names a currency, so EUR here is what the gateway picks under this
            // Plugin's settings.
            Assert.Equal("EUR", (string?)transaction["currency_code"]);
        }
    }

    [Fact]
    public async Task GetStatusReadsReadyAsPendingAndAPaidOneWithItsAmount()
    {
        var plugin = new Plugin();
        var declined = (await PayAsync(plugin)).GatewayOrderId;
        var paid = (await PayAsync(plugin, currency: "826")).GatewayOrderId;
        var plainDecline = (await PayAsync(plugin)).GatewayOrderId;
        // A declined attempt leaves the transaction's status as it was, so these two stay ready
        // and differ only in their error codes.
        plugin.Paddle.Decline(declined, "not_enough_balance");
        plugin.Paddle.Decline(plainDecline, "declined");

        // Read before Pay, while the transaction is still ready.
        var pending = await plugin.Gateway.GetStatusAsync(paid, None);
        plugin.Paddle.Pay(paid);
        var done = await plugin.Gateway.GetStatusAsync(paid, None);
        var failedAttempt = await plugin.Gateway.GetStatusAsync(declined, None);
        var unknown = await plugin.Gateway.GetStatusAsync("txn_unknown", None);

        Assert.Equal((GatewayPaymentState.Pending, "ready"), (pending.State, pending.RawStatus));
        // After Pay the raw status is completed. The amount is the 1999 of PayAsync, and the
        // currency comes back as the numeric "826" that was asked for.
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Paid, paid, "completed", 1999, "826"), done);
        // A failed attempt does not fail the payment: it stays Pending and only carries the
        // reason, here InsufficientFunds mapped from not_enough_balance.
        Assert.Equal((GatewayPaymentState.Pending, PaymentFailureReason.InsufficientFunds),
            (failedAttempt.State, failedAttempt.FailureReason));
        Assert.Equal(PaymentFailureReason.Declined, (await plugin.Gateway.GetStatusAsync(plainDecline, None)).FailureReason);
        // An unknown id is not thrown: the 404 from Paddle comes back as Failed, with Paddle's
        // error code as the raw status.
        Assert.Equal((GatewayPaymentState.Failed, "entity_not_found"), (unknown.State, unknown.RawStatus));
    }

    [Fact]
    public async Task RefundOpensOneRefundPerRefundIdAndOnlyOnAPaidTransaction()
    {
        var plugin = new Plugin();
        var order = (await PayAsync(plugin)).GatewayOrderId;
        var unpaid = (await PayAsync(plugin)).GatewayOrderId;
        plugin.Paddle.Pay(order);

        var refund = await plugin.Gateway.RefundAsync(new RefundInstruction(order, "rf_1", 500), None);
        // The same refund id a second time gives the same adjustment id back and opens no second
        // refund, as the single adjustment listed below shows.
        var again = await plugin.Gateway.RefundAsync(new RefundInstruction(order, "rf_1", 500), None);

        Assert.StartsWith("adj_", refund);
        Assert.Equal(refund, again);
        var opened = Assert.Single(await plugin.ListAsync($"adjustments?transaction_id={order}&action=refund"))!;
        Assert.Equal("500", (string?)opened["totals"]!["total"]);
        // A refund on a transaction that was never paid is an InvalidOperationException for the
        // caller.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => plugin.Gateway.RefundAsync(new RefundInstruction(unpaid, "rf_2", 500), None));
    }

    [Fact]
    public async Task CancelCancelsOnceAndLeavesAPaidTransaction()
    {
        var plugin = new Plugin();
        var open = (await PayAsync(plugin)).GatewayOrderId;
        var paid = (await PayAsync(plugin)).GatewayOrderId;
        plugin.Paddle.Pay(paid);

        // The first cancel changes the status and the second finds it already canceled; a
        // completed transaction is left as it is and reported NotCancellable.
        Assert.Equal(PaymentCancelOutcome.Cancelled, (await plugin.Gateway.CancelPaymentAsync(open, None)).Outcome);
        Assert.Equal(PaymentCancelOutcome.AlreadyCancelled, (await plugin.Gateway.CancelPaymentAsync(open, None)).Outcome);
        Assert.Equal(PaymentCancelOutcome.NotCancellable, (await plugin.Gateway.CancelPaymentAsync(paid, None)).Outcome);
        Assert.Equal(GatewayPaymentState.Failed, (await plugin.Gateway.GetStatusAsync(open, None)).State);
    }

    [Fact]
    public async Task StatusReportTellsAnAcceptedKeyFromARefusedOrMismatchedOne()
    {
        var ok = await new Plugin().Gateway.GetStatusAsync(None);
        // Another sandbox key is answered with 403 and reads as refused. A live key while the mode
        // is still Sandbox is caught as a mismatch with the mode setting.
        var otherKey = await new Plugin(settings: ("api_key", "pdl_sdbx_other")).Gateway.GetStatusAsync(None);
        var liveKey = await new Plugin(settings: ("api_key", "pdl_live_key")).Gateway.GetStatusAsync(None);
        // " Live " is still taken as live mode despite the spaces. The live host cannot be reached
        // from the in-memory account, so the check ends as a Transport failure.
        var unreachable = await new Plugin(settings: [("api_key", "pdl_live_key"), ("mode", " Live ")])
            .Gateway.GetStatusAsync(None);

        Assert.Equal(new(PluginHealth.Ok, "Paddle accepted the API key for the Sandbox environment."), ok);
        Assert.Equal(new(PluginHealth.Error, "Paddle refused the API key for the Sandbox environment."), otherKey);
        Assert.Equal(PluginHealth.Error, liveKey.Health);
        Assert.Contains("does not match the 'mode' setting", liveKey.Message);
        Assert.Equal(PluginHealth.Error, unreachable.Health);
        Assert.Equal("Paddle could not be asked: Paddle check connection failed: Transport", unreachable.Message);
    }

    [Fact]
    public async Task WebhookAsksTheHostToReadTheSignedTransactionAgain()
    {
        var plugin = new Plugin();
        var host = new RecordingHost();
        // The timestamp comes from Plugin.Now, and the header takes the form
        // ts=<seconds>;h1=<signature over the timestamp and body>.
        var timestamp = Plugin.Now.ToUnixTimeSeconds().ToString();
        var body = Encoding.UTF8.GetBytes("""{"event_type":"transaction.completed","data":{"id":"txn_1"}}""");
        var unreadable = "not json"u8.ToArray();
        // The header name is lowercase here, and the signed call still has to be found and
        // answered 200.
        PluginCall Call(byte[] bytes, string signature)
            => new(bytes, new Dictionary<string, IReadOnlyList<string>> { ["paddle-signature"] = [signature] }, host);

        var signed = await plugin.Gateway.HandleAsync(Call(body, $"ts={timestamp};h1={Plugin.Sign(timestamp, body, Plugin.Secret)}"), None);
        var forged = await plugin.Gateway.HandleAsync(Call(body, $"ts={timestamp};h1={Plugin.Sign(timestamp, body, "other")}"), None);
        var notAnEvent = await plugin.Gateway.HandleAsync(
            Call(unreadable, $"ts={timestamp};h1={Plugin.Sign(timestamp, unreadable, Plugin.Secret)}"), None);

        // A forged signature gets 400, but a correctly signed body that is not an event is still
        // answered 200. Only the signed transaction.completed event asks the host for a read, so
        // Reads holds txn_1 alone.
        Assert.Equal((200, 400, 200), (signed.Status, forged.Status, notAnEvent.Status));
        Assert.Equal(["txn_1"], host.Reads);
    }

    [Fact]
    public void CurrenciesComeFromTheSettingAndTheNumericCodes()
    {
        // The setting "gbp" is lowercase, and CurrencyCode gives its numeric code 826; a blank
        // setting gives 840.
        var plugin = new Plugin(settings: ("currency", "gbp"));

        Assert.Equal("826", plugin.Gateway.CurrencyCode);
        Assert.Equal("840", new Plugin(settings: ("currency", " ")).Gateway.CurrencyCode);
        // 978 is accepted even though the setting names GBP, while the alphabetic "EUR" is not,
        // since only numeric codes are taken.
        Assert.True(plugin.Gateway.AcceptsCurrency("978"));
        Assert.False(plugin.Gateway.AcceptsCurrency("EUR"));
        Assert.Throws<InvalidOperationException>(() => new Plugin(settings: ("currency", "XXX")).Gateway.CurrencyCode);
    }
}
