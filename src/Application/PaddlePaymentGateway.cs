using Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Json;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PaddleFailureKind = Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums.PaddleFailureKind;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application;

/// <summary>
///     Charges through Paddle. A transaction is created on the merchant account,
///     the customer pays on Paddle's hosted checkout, a signed event tells the
///     host to look again, and the payment is read back by id before it is
///     believed. A refund is an adjustment found again by the host's refund id,
///     so a repeated call does not refund twice.
/// </summary>
public sealed class PaddlePaymentGateway
    : PaymentGatewayBase, IPaymentCancelPlugin, IPluginStatus, IPluginEndpoints
{
    /// <summary>
    /// Serves both as the plugin id given to the host base class and as the name of the HttpClient
    /// taken from the factory, so both always carry the same value.
    /// </summary>
    public const string PluginId = "paddle";

    private const string DefaultCurrency = "USD";
    private const string SandboxModeName = "sandbox";
    private const string LiveModeName = "live";

    private readonly ILogger<PaddlePaymentGateway> _logger;
    private readonly HttpClient _http;
    private readonly PluginHttp _pluginHttp;
    private readonly TimeProvider _time;

    public PaddlePaymentGateway(IConfiguration configuration,
        ILogger<PaddlePaymentGateway> logger,
        IHttpClientFactory httpClientFactory)
        : this(configuration, logger, httpClientFactory.CreateClient(PluginId), TimeProvider.System)
    {
    }

    /// <summary>
    /// The one clock given here reaches the HTTP helper and, through HandleAsync, the webhook
    /// signature check, so both read the same time.
    /// </summary>
    internal PaddlePaymentGateway(
        IConfiguration configuration,
        ILogger<PaddlePaymentGateway> logger,
        HttpClient httpClient,
        TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        // The clock is handed to PluginHttp at once, so a null one is refused before anything is
        // built on it.
        ArgumentNullException.ThrowIfNull(time);
        _logger = logger;
        _http = httpClient;
        _pluginHttp = new PluginHttp(time);
        _time = time;
    }

    /// <summary>
    ///     The configured account currency, as its numeric code.
    /// </summary>
    public string CurrencyCode => ConfiguredCurrency().Numeric;

    /// <summary>
    /// Takes a numeric currency code, while the configured currency is set by its three-letter code
    /// in ConfiguredCurrency.
    /// </summary>
    public bool AcceptsCurrency(string currencyNumeric)
        => PaddleCurrencies.FromNumeric(currencyNumeric) is not null;

    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);

        // A client is built for each call, so a changed mode or key applies on the next call. A
        // mode that does not suit the key throws before any request goes out.
        var client = CreateClient();
        // The customer is settled first because its id is sent with the transaction. Null leaves
        // the charge without a customer.
        var customerId = await EnsureCustomerAsync(client, instruction.PayerEmail, ct);
        var transaction = await client.CreateTransactionAsync(
            instruction, ChargeCurrency(instruction), ConfiguredTaxCategory(), customerId, ct);

        if (string.IsNullOrEmpty(transaction.Id)
            || !PaddleCheckoutUrls.Opens(transaction.CheckoutUrl, transaction.Id))
        {
            // A charge is only worth the address its money flows through: one
            // that opens another transaction, or points nowhere, is refused
            // before the customer is anywhere near it.
            throw new InvalidOperationException(
                "Paddle: the checkout address does not open the transaction that was created.");
        }

        return new PaymentSession(transaction.Id, transaction.CheckoutUrl);
    }

    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        PaddleTransaction transaction;
        try
        {
            // Only a not-found failure becomes an answer here. Any other PaddleApiException
            // reaches the caller, so a connection with no answer never reads as a failed payment.
            transaction = await CreateClient().GetTransactionAsync(gatewayOrderId, ct);
        }
        catch (PaddleApiException ex) when (ex.Kind is PaddleFailureKind.NotFound)
        {
            // A transaction Paddle never heard of is a definite answer, kept
            // apart from a connection that simply had no answer.
            return PaddleTransactionStatusMapper.NotFound(ex.ErrorCode).Status;
        }

        // The requested id goes in so that a paid answer for a different transaction is held back
        // as unusable.
        var status = PaddleTransactionStatusMapper.Map(transaction, gatewayOrderId);

        if (status.PaidAnswerUnusable)
        {
            // A paid answer that cannot be trusted stays pending and is asked
            // about again the next time it is looked at.
            _logger.LogWarning(
                "Paddle reports transaction {TransactionId} as paid, but the answer does not match the request or carries no usable amount, so it is kept pending",
                gatewayOrderId);
        }

        return status.Status;
    }

    public async Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.GatewayOrderId);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.RefundId);

        // Zero and negative amounts are refused before Paddle is asked anything.
        if (instruction.AmountMinor <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(instruction),
                instruction.AmountMinor, "A refund amount must be positive.");
        }

        var client = CreateClient();
        // The paid state and the line item are read from Paddle rather than taken from the caller.
        var transaction = await client.GetTransactionAsync(instruction.GatewayOrderId, ct);

        // A refund is opened against one sold line, so a paid transaction without a line item id
        // cannot be refunded either.
        if (!PaddleTransactionStatusMapper.IsPaidStatus(transaction)
            || string.IsNullOrEmpty(transaction.LineItemId))
        {
            throw new InvalidOperationException(
                "Paddle: the transaction has no paid amount that can be refunded.");
        }

        // A refund already opened for this RefundId is returned instead of a second one, so a
        // retried call does not refund twice. Its status is not checked again here.
        var earlier = PaddleRefundLedger.FindEarlier(
            await client.ListRefundsAsync(instruction.GatewayOrderId, ct), instruction.RefundId);

        // A match without an id counts as no match, and a new refund is opened.
        if (earlier?.Id is { Length: > 0 } id)
        {
            return id;
        }

        // The reason is built from RefundId by the same ledger that searches for it, which is what
        // lets a later call find this refund.
        var adjustment = await client.CreateRefundAsync(
            instruction.GatewayOrderId, transaction.LineItemId,
            instruction.AmountMinor, PaddleRefundLedger.ReasonFor(instruction.RefundId), ct);

        // Opening is not paying. An adjustment the ledger does not count raises RefundNotDone, so
        // no refund id goes back to the host.
        if (string.IsNullOrEmpty(adjustment.Id) || !PaddleRefundLedger.Counts(adjustment))
        {
            _logger.LogWarning("Paddle refund of transaction {TransactionId} ended with status {Status}",
                instruction.GatewayOrderId, adjustment.Status);
            throw new PaddleApiException(PaddleOperations.CreateRefund,
                PaddleFailureKind.RefundNotDone);
        }

        return adjustment.Id;
    }

    public async Task<PaymentCancelResult> CancelPaymentAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        var client = CreateClient();
        var current = await client.GetTransactionAsync(gatewayOrderId, ct);

        // The status is read first. A transaction that is already canceled gets no second cancel
        // call, and only Draft and Ready are ever sent one.
        switch (current.StatusKind)
        {
            case PaddleTransactionStatus.Draft or PaddleTransactionStatus.Ready:
                await client.CancelTransactionAsync(gatewayOrderId, ct);
                return new PaymentCancelResult(PaymentCancelOutcome.Cancelled, gatewayOrderId);

            case PaddleTransactionStatus.Canceled:
                return new PaymentCancelResult(PaymentCancelOutcome.AlreadyCancelled, gatewayOrderId);

            default:
                return new PaymentCancelResult(PaymentCancelOutcome.NotCancellable, gatewayOrderId);
        }
    }

    /// <summary>
    ///     Proves the merchant account answers for the configured environment.
    /// </summary>
    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        PaddleMode mode;
        IPaddleApi client;

        // Both calls throw InvalidOperationException on bad settings. Here that becomes an Error
        // report rather than an exception.
        try
        {
            mode = ConfiguredMode();
            client = CreateClient();
        }
        catch (InvalidOperationException ex)
        {
            return new PluginStatusReport(PluginHealth.Error, ex.Message);
        }

        try
        {
            await client.CheckConnectionAsync(ct);
        }
        catch (PaddleApiException ex) when (IsKeyRefusal(ex))
        {
            // A key that authenticates in the other environment is the classic
            // mix-up here, so it is the message worth giving its own sentence.
            return new PluginStatusReport(
                PluginHealth.Error,
                $"Paddle refused the API key for the {mode} environment.");
        }
        catch (PaddleApiException ex)
        {
            // Any other failure passes its own message on, since it says nothing certain about the
            // key.
            return new PluginStatusReport(PluginHealth.Error,
                "Paddle could not be asked: " + ex.Message);
        }

        return new PluginStatusReport(PluginHealth.Ok,
            $"Paddle accepted the API key for the {mode} environment.");
    }

    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // The endpoint is built for each call, so the webhook_secret setting is read again on
        // every request.
        var endpoint = new PaddleWebhookEndpoint(
            GetConfig(PaddleConfigKeys.WebhookSecret), new PaddleEventReader(), _time, _logger);
        return await endpoint.HandleAsync(call, ct);
    }

    /// <summary>
    ///     A definite refusal of the key itself: Paddle reached the account and
    ///     turned it away, which no amount of trying again changes.
    /// </summary>
    private static bool IsKeyRefusal(PaddleApiException ex)
        => ex.Kind == PaddleFailureKind.Refused
           && ex.HttpStatus is 401 or 403;

    /// <summary>
    ///     Makes sure a charge is tied to a customer on Paddle's side.
    /// </summary>
    /// <remarks>
    ///     An address Paddle already knows reuses its customer; any other one
    ///     gets a new customer. Without an address the charge is anonymous.
    /// </remarks>
    private static async Task<string?> EnsureCustomerAsync(
        IPaddleApi client, string? payerEmail, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(payerEmail))
        {
            return null;
        }

        // Trimmed so that lookup and creation use the same form. A whitespace-only address counts
        // as none.
        var email = payerEmail.Trim();

        // The lookup comes first, so an address Paddle already knows reuses its customer instead
        // of adding another.
        return await client.FindCustomerIdAsync(email, ct)
               ?? await client.CreateCustomerAsync(email, ct);
    }

    private IPaddleApi CreateClient()
    {
        var mode = ConfiguredMode();
        var apiKey = Require(PaddleConfigKeys.ApiKey);

        // A key from the wrong environment is caught here by its prefix, before any request is
        // made.
        if (!PaddleApiKeys.Suits(mode, apiKey))
        {
            throw new InvalidOperationException(
                $"Paddle: the 'api_key' setting does not match the 'mode' setting ({mode}): "
                + "a sandbox key starts with pdl_sdbx_ and a live key with pdl_live_.");
        }

        var options = new PaddleClientOptions(mode, apiKey);
        return new PaddleApiClient(_http, _pluginHttp, options, _logger);
    }

    private PaddleMode ConfiguredMode()
    {
        // A missing mode means sandbox, so an unset value never charges live.
        var raw = GetConfig(PaddleConfigKeys.Mode)?.Trim();

        if (string.IsNullOrEmpty(raw))
        {
            return PaddleMode.Sandbox;
        }

        // Compared after trimming and lower-casing, so " Live " selects live.
        return raw.ToLowerInvariant() switch
        {
            SandboxModeName => PaddleMode.Sandbox,
            LiveModeName => PaddleMode.Live,
            _ => throw new InvalidOperationException("Paddle: the 'mode' setting must be 'sandbox' or 'live'.")
        };
    }

    /// <summary>
    ///     The currency one charge is taken in: the instruction's own sale
    ///     currency, or the configured one for a caller that names none.
    /// </summary>
    private PaddleCurrency ChargeCurrency(PaymentInstruction instruction)
    {
        // Only a null currency falls back to the configured one. Any other value must be a known
        // numeric code, or the charge is refused.
        if (instruction.Currency is null)
        {
            return ConfiguredCurrency();
        }

        return PaddleCurrencies.FromNumeric(instruction.Currency)
               ?? throw new ArgumentException(
                   "Paddle: currency '" + instruction.Currency + "' is not one this plugin charges in.",
                   nameof(instruction));
    }

    /// <summary>
    ///     The account currency, read from its three-letter code; US dollars
    ///     when none is set.
    /// </summary>
    private PaddleCurrency ConfiguredCurrency()
    {
        var raw = GetConfig(PaddleConfigKeys.Currency);
        // A blank setting means USD.
        var alpha = string.IsNullOrWhiteSpace(raw) ? DefaultCurrency : raw.Trim();

        return PaddleCurrencies.FromAlpha(alpha)
               ?? throw new InvalidOperationException("Paddle: '" + alpha + "' is not a currency this plugin charges in.");
    }

    /// <summary>
    ///     The tax category charges are sold under: the standard one when none
    ///     is set, otherwise the stated one.
    /// </summary>
    private PaddleTaxCategory ConfiguredTaxCategory()
    {
        var raw = GetConfig(PaddleConfigKeys.TaxCategory)?.Trim();

        if (string.IsNullOrEmpty(raw))
        {
            return PaddleTaxCategory.Standard;
        }

        // Unknown marks text that does not parse, and it is refused rather than sent.
        var category = PaddleWire.Parse<PaddleTaxCategory>(raw, PaddleTaxCategory.Unknown);

        return category != PaddleTaxCategory.Unknown
            ? category
            : throw new InvalidOperationException("Paddle: '" + raw + "' is not a known tax category.");
    }

    private string Require(string key)
    {
        var value = GetConfig(key);
        // Whitespace-only counts as missing, and the value is returned untrimmed.
        return string.IsNullOrWhiteSpace(value)
            ? throw new InvalidOperationException("Paddle: '" + key + "' setting is required.")
            : value;
    }
}
