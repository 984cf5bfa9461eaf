// An example host: it does the panel's part and no more, so that each job of the plugin can be run
// by hand. It reads one command a line from standard input until the input ends; see README.md.
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PaddleApi;
using Renrelia.Hostpanel.Plugins.Paddle.Application;

// A console host drives the Paddle payment gateway by hand. It does this without the panel and
// without the network. Settings come from appsettings.json next to the program, and command-line
// arguments override keys of the same name because they are added later. The gateway's HTTP
// clients all run over one in-memory PaddleApiStandIn, whose state lasts for the whole run. Each
// input line is split into words and matched against a command pattern, and its result is written
// to standard output. A failing command prints the exception's type and message, and the loop goes
// on to the next line.
var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
    .AddCommandLine(args)
    .Build();

// Logs go to standard error, so that standard output carries the results alone.
using var logging = LoggerFactory.Create(builder => builder
    .AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace));
// The key the in-memory API accepts must be set, or the host stops here before any command is
// read; the gateway reads its own key from the same configuration, so the two have to agree for
// calls to be accepted.
var paddle = new PaddleApiStandIn(configuration["paddle_stand_in:api_key"]
    ?? throw new InvalidOperationException("paddle_stand_in:api_key is not set."));
var gateway = new PaddlePaymentGateway(configuration, logging.CreateLogger<PaddlePaymentGateway>(),
    new StandInHttpClientFactory(paddle));
var host = new ExampleHost(gateway);
var ct = CancellationToken.None;

// ReadLine gives null only at the end of input, which is the only way the loop ends.
while (Console.ReadLine() is { } line)
{
    // Runs of spaces collapse, so a blank or all-space line gives an empty array and is skipped by
    // the first case.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    try
    {
        switch (words)
        {
            case []:
                break;
            case ["pay", var amount, .. var rest] when rest.Length <= 2:
                var currency = rest.Length > 0 && rest[0] != "-" ? rest[0] : null;
                // long.Parse throws on an amount that is not a whole number, and the catch below
                // prints that.
                var session = await gateway.CreatePaymentAsync(
                    new PaymentInstruction(long.Parse(amount), currency, "Hosting", rest.ElementAtOrDefault(1)), ct);
                Console.WriteLine($"{session.GatewayOrderId} {session.RedirectUrl}");
                break;
            case ["status", var orderId]:
                Console.WriteLine(Describe(await gateway.GetStatusAsync(orderId, ct)));
                break;
            // All three arguments are needed; the refund id is passed through as given and the
            // amount is in minor units.
            case ["refund", var orderId, var refundId, var amount]:
                Console.WriteLine(await gateway.RefundAsync(new RefundInstruction(orderId, refundId, long.Parse(amount)), ct));
                break;
            case ["cancel", var orderId]:
                Console.WriteLine((await gateway.CancelPaymentAsync(orderId, ct)).Outcome);
                break;
            case ["health"]:
                // The overload without an order id asks for the gateway's health report rather
                // than an order's status.
                var report = await gateway.GetStatusAsync(ct);
                Console.WriteLine($"{report.Health}: {report.Message}");
                break;
            case ["currency"]:
                Console.WriteLine(gateway.CurrencyCode);
                break;
            // With an argument, this checks a numeric currency code such as 978 against what the
            // gateway accepts; without one, the case above prints the gateway's own code.
            case ["currency", var numeric]:
                Console.WriteLine(gateway.AcceptsCurrency(numeric));
                break;
            case ["webhook", var bodyFile, var signature]:
                // The signature must be a single word, because the line is split on spaces; the
                // file is read as raw bytes, so the body the signature was made for reaches the
                // gateway unchanged.
                var headers = new Dictionary<string, IReadOnlyList<string>> { ["Paddle-Signature"] = [signature] };
                var reply = await gateway.HandleAsync(new PluginCall(await File.ReadAllBytesAsync(bodyFile), headers, host), ct);
                Console.WriteLine(reply.Status);
                break;
            // Reached by any unknown command and by a known one with the wrong number of words.
            default:
                Console.WriteLine("commands: pay <amount-minor> [<currency-numeric>|-] [<email>] | status <id> | "
                    + "refund <id> <refund-id> <amount-minor> | cancel <id> | health | currency [<numeric>] | "
                    + "webhook <body-file> <signature>");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{ex.GetType().Name}: {ex.Message}");
    }
}

// Fields without a value print as nothing after their '='.
static string Describe(GatewayPaymentStatus status)
    => $"{status.State} raw={status.RawStatus} amount={status.AmountMinor} currency={status.Currency} "
       + $"failure={status.FailureReason}";

/// <summary>Hands out clients over the Paddle stand-in, named as the plugin asks.</summary>
internal sealed class StandInHttpClientFactory(HttpMessageHandler handler) : IHttpClientFactory
{
    /// <summary>
    /// The name is ignored and every client shares the one handler; disposeHandler false keeps that
    /// handler, and the customers and transactions it holds, alive when a client is disposed.
    /// </summary>
    public HttpClient CreateClient(string name) => new(handler, disposeHandler: false);
}

/// <summary>The host side of a webhook: it reads the order again through the gateway and prints it.</summary>
internal sealed class ExampleHost(PaddlePaymentGateway gateway) : IPluginHostPaymentApi
{
    /// <summary>
    /// Called back through the host when a webhook names an order: it reads the order once more
    /// through the same gateway and prints its state.
    /// </summary>
    public async Task RequestOrderReadAsync(string orderId, CancellationToken ct)
    {
        var status = await gateway.GetStatusAsync(orderId, ct);
        Console.WriteLine($"host read {orderId} again: {status.State} raw={status.RawStatus}");
    }
}
