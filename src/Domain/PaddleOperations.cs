namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
///     The operation names single failures are raised under, so an exception
///     reads the same wherever it was born.
/// </summary>
internal static class PaddleOperations
{
    /// <summary>
    /// These name the step in a PaddleApiException, as RefundAsync does with CreateRefund. Changing
    /// a text changes how those failures read.
    /// </summary>
    public const string CreateTransaction = "create transaction";
    public const string GetTransaction = "get transaction";
    public const string ListRefunds = "list refunds";
    public const string CreateRefund = "create refund";
    public const string FindCustomer = "find customer";
    public const string CreateCustomer = "create customer";
    public const string CancelTransaction = "cancel transaction";
    public const string CheckConnection = "check connection";
}
