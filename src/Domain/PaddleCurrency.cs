namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>A supported currency, with its ISO 4217 alpha code and its ISO 4217 numeric
/// code.</summary>
/// <param name="Alpha">The ISO 4217 alpha code, e.g. "USD".</param>
/// <param name="Numeric">The ISO 4217 numeric code, e.g. "840".</param>
internal sealed record PaddleCurrency(string Alpha, string Numeric);
