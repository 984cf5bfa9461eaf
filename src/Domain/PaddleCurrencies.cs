namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>The ISO 4217 currencies the plugin supports, with their alpha and numeric codes.</summary>
internal static class PaddleCurrencies
{
    /// <summary>
    /// Lookups scan this array in order and return the first match, so each code belongs here once.
    /// Numeric codes are compared ordinally as three-digit strings, so "36" does not find "036".
    /// Alpha codes match in any case, so "usd" finds USD.
    /// </summary>
    private static readonly PaddleCurrency[] Supported =
    [
        new("AUD", "036"), new("BRL", "986"), new("CAD", "124"), new("CHF", "756"), new("CNY", "156"),
        new("CZK", "203"), new("DKK", "208"), new("EUR", "978"), new("GBP", "826"), new("HKD", "344"),
        new("ILS", "376"), new("INR", "356"), new("JPY", "392"), new("KRW", "410"), new("MXN", "484"),
        new("NOK", "578"), new("NZD", "554"), new("PLN", "985"), new("SEK", "752"), new("SGD", "702"),
        new("THB", "764"), new("TRY", "949"), new("UAH", "980"), new("USD", "840"), new("ZAR", "710"),
    ];

    /// <summary>Finds the supported currency by its ISO 4217 numeric code.</summary>
    /// <param name="numeric">The numeric code, e.g. "840".</param>
    /// <returns>The currency, or <see langword="null" /> when it is not supported.</returns>
    public static PaddleCurrency? FromNumeric(string numeric)
        => Supported.FirstOrDefault(c => string.Equals(c.Numeric, numeric, StringComparison.Ordinal));

    /// <summary>Finds the supported currency by its ISO 4217 alpha code.</summary>
    /// <param name="alpha">The alpha code, e.g. "USD".</param>
    /// <returns>The currency, or <see langword="null" /> when it is not supported.</returns>
    public static PaddleCurrency? FromAlpha(string alpha)
        => Supported.FirstOrDefault(c => string.Equals(c.Alpha, alpha, StringComparison.OrdinalIgnoreCase));
}
