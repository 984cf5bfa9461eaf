using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Paddle.Domain;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions;
using PaddleFailureKind = Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums.PaddleFailureKind;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure;

/// <summary>
///     Speaks Paddle Billing's REST API in JSON for one mode and key. Every request goes through
///     the host's PluginHttp, and the key travels only in the Authorization header: it is never
///     logged.
/// </summary>
/// <remarks>
///     Every failure is a PaddleApiException under the call's PaddleOperations name: no answer is
///     Transport, 404 is NotFound, any other non-2xx is Refused, and a 2xx body that is not the
///     expected JSON is UnreadableAnswer.
/// </remarks>
internal sealed class PaddleApiClient(
    HttpClient http, PluginHttp pluginHttp, PaddleClientOptions options, ILogger logger) : IPaddleApi
{
    private static readonly Uri SandboxAddress = new("https://sandbox-api.paddle.com/");
    private static readonly Uri LiveAddress = new("https://api.paddle.com/");

    /// <summary>
    ///     A missing or null field that a wire record requires makes the answer unreadable rather
    ///     than a record with holes; null request fields are left out.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
    };

    public async Task<PaddleTransaction> CreateTransactionAsync(
        PaymentInstruction instruction, PaddleCurrency currency,
        PaddleTaxCategory taxCategory, string? customerId, CancellationToken ct)
    {
        // One item of a non-catalog price, so no product has to be set up on the account first.
        var price = new
        {
            description = instruction.Description,
            name = instruction.Description,
            unit_price = new { amount = PaddleAmounts.ToText(instruction.AmountMinor), currency_code = currency.Alpha },
            product = new { name = instruction.Description, tax_category = PaddleTaxCategories.ToWire(taxCategory) },
        };
        // Both currency_code fields come from the same currency, so the item price and the
        // transaction always agree. A null customerId is left out of the JSON by WhenWritingNull
        // rather than being sent as null.
        var body = new
        {
            items = new[] { new { quantity = 1, price } },
            currency_code = currency.Alpha,
            customer_id = customerId,
        };

        var answer = await SendAsync<PaddleTransactionWire>(
            PaddleOperations.CreateTransaction, HttpMethod.Post, "transactions", body, ct);
        return answer.Data.ToDomain();
    }

    /// <summary>
    /// The email is escaped, so '@' goes out as %40 and a '+' is not read as a space. An empty list
    /// gives null, and with several matches the first one listed is taken.
    /// </summary>
    public async Task<string?> FindCustomerIdAsync(string email, CancellationToken ct)
    {
        var answer = await SendAsync<IReadOnlyList<PaddleCustomerWire>>(
            PaddleOperations.FindCustomer, HttpMethod.Get, "customers?email=" + Uri.EscapeDataString(email), null, ct);
        return answer.Data.FirstOrDefault()?.Id;
    }

    public async Task<string> CreateCustomerAsync(string email, CancellationToken ct)
    {
        var answer = await SendAsync<PaddleCustomerWire>(
            PaddleOperations.CreateCustomer, HttpMethod.Post, "customers", new { email }, ct);
        return answer.Data.Id;
    }

    /// <summary>
    /// A 2xx answer alone does not prove the cancel. Paddle can answer successfully while the
    /// transaction keeps another status, such as a paid one, and that case is turned into
    /// NotCanceled here.
    /// </summary>
    public async Task CancelTransactionAsync(string transactionId, CancellationToken ct)
    {
        var answer = await SendAsync<PaddleTransactionWire>(
            PaddleOperations.CancelTransaction, HttpMethod.Patch, TransactionPath(transactionId),
            new { status = "canceled" }, ct);

        // Paddle answers with the status the transaction has after the call.
        if (answer.Data.ToDomain().StatusKind != PaddleTransactionStatus.Canceled)
        {
            throw new PaddleApiException(PaddleOperations.CancelTransaction, PaddleFailureKind.NotCanceled);
        }
    }

    /// <summary>
    /// per_page=1 keeps the answer small. JsonElement takes any data shape, because only whether
    /// the call succeeds matters here.
    /// </summary>
    public Task CheckConnectionAsync(CancellationToken ct)
        => SendAsync<JsonElement>(PaddleOperations.CheckConnection, HttpMethod.Get, "customers?per_page=1", null, ct);

    public async Task<PaddleTransaction> GetTransactionAsync(string transactionId, CancellationToken ct)
    {
        var answer = await SendAsync<PaddleTransactionWire>(
            PaddleOperations.GetTransaction, HttpMethod.Get, TransactionPath(transactionId), null, ct);
        return answer.Data.ToDomain();
    }

    /// <summary>
    /// The query limits the list to refund adjustments of this one transaction; other actions on it
    /// are not returned.
    /// </summary>
    public async Task<IReadOnlyList<PaddleAdjustment>> ListRefundsAsync(string transactionId, CancellationToken ct)
    {
        var answer = await SendAsync<IReadOnlyList<PaddleAdjustmentWire>>(
            PaddleOperations.ListRefunds, HttpMethod.Get,
            "adjustments?transaction_id=" + Uri.EscapeDataString(transactionId)
            + "&action=" + PaddleAdjustmentActions.Refund, null, ct);

        // PaddleRefundLedger needs the whole history, so one page of it is no answer.
        if (answer.Meta?.Pagination?.HasMore == true)
        {
            throw new PaddleApiException(PaddleOperations.ListRefunds, PaddleFailureKind.IncompleteRefundList);
        }

        return answer.Data.Select(adjustment => adjustment.ToDomain()).ToList();
    }

    /// <summary>
    /// Always a partial refund of one line item for the given amount; the amount goes out as text
    /// from PaddleAmounts.ToText and the reason is sent as given.
    /// </summary>
    public async Task<PaddleAdjustment> CreateRefundAsync(
        string transactionId, string lineItemId, long amountMinor, string reason, CancellationToken ct)
    {
        var body = new
        {
            action = PaddleAdjustmentActions.Refund,
            transaction_id = transactionId,
            reason,
            type = "partial",
            items = new[] { new { item_id = lineItemId, type = "partial", amount = PaddleAmounts.ToText(amountMinor) } },
        };

        var answer = await SendAsync<PaddleAdjustmentWire>(
            PaddleOperations.CreateRefund, HttpMethod.Post, "adjustments", body, ct);
        return answer.Data.ToDomain();
    }

    /// <summary>
    /// Escaping keeps the id one path segment, so a '?' or '#' in it becomes %3F or %23 instead of
    /// starting a query or fragment.
    /// </summary>
    private static string TransactionPath(string transactionId) => "transactions/" + Uri.EscapeDataString(transactionId);

    private async Task<PaddleEnvelopeWire<T>> SendAsync<T>(
        string operation, HttpMethod method, string path, object? body, CancellationToken ct)
    {
        // The request is disposed when the method returns, after the response has been read.
        using var request = new HttpRequestMessage(
            method, new Uri(options.Mode == PaddleMode.Live ? LiveAddress : SandboxAddress, path));
        // The key is set here only, per request, and none of the log calls below include the
        // request or its headers.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", options.ApiKey);
        // Calls without a body, such as the GETs, send no content at all.
        if (body is not null)
        {
            request.Content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json");
        }

        HttpResponseMessage response;
        try
        {
            // Only HttpRequestException and TimeoutException become Transport. Anything else,
            // including cancellation through ct, leaves this method unchanged.
            response = await pluginHttp.SendAsync(http, request, ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or TimeoutException)
        {
            logger.LogWarning(ex, "Paddle {Operation} got no answer", operation);
            throw new PaddleApiException(operation, PaddleFailureKind.Transport, inner: ex);
        }

        using (response)
        {
            var status = (int)response.StatusCode;
            // The body is read before the status is checked, so an error answer still gives
            // ErrorCodeOf its text.
            var text = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("Paddle {Operation} answered HTTP {Status}", operation, status);
                // Only 404 counts as NotFound. Every other non-2xx, such as 400, 403 or 500, is
                // Refused and carries the HTTP status and Paddle's error code when the body has
                // one.
                throw new PaddleApiException(operation,
                    response.StatusCode == HttpStatusCode.NotFound ? PaddleFailureKind.NotFound : PaddleFailureKind.Refused,
                    status, ErrorCodeOf(text));
            }

            try
            {
                var envelope = JsonSerializer.Deserialize<PaddleEnvelopeWire<T>>(text, Json);
                // A body of "null", or an envelope whose data is null, is thrown as a
                // JsonException so that it lands in the same catch and is reported as
                // UnreadableAnswer.
                return envelope is null || envelope.Data is null ? throw new JsonException("The answer carries no data.") : envelope;
            }
            catch (JsonException ex)
            {
                // Only the operation and status are logged; the unreadable body is not.
                logger.LogWarning("Paddle {Operation} answered HTTP {Status} with a body it could not read", operation, status);
                throw new PaddleApiException(operation, PaddleFailureKind.UnreadableAnswer, status, inner: ex);
            }
        }
    }

    /// <summary>Paddle's error.code from an error body, or null when the body carries none.</summary>
    private static string? ErrorCodeOf(string text)
    {
        try
        {
            // A body that is not JSON, an empty one, or a body of "null" all give null, so a
            // failed answer is still reported with its HTTP status.
            return JsonSerializer.Deserialize<PaddleErrorWire>(text, Json)?.Error.Code;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
