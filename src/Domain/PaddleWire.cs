using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

internal static class PaddleWire
{
    /// <summary>
    /// Every geteway token is an ASCII letter run once its underscores and
    /// hyphens are dropped: <c>checkout_failed</c>, <c>esmv_tax_verified</c>.
    /// Matching letters rather than the decorations lets one method serve
    /// all of the token shapes, and anything else in a future release lands
    /// in the enum's <c>Unknown</c> row instead of throwing mid-webhook.
    /// </summary>
    public static TEnum Parse<TEnum>(string raw, TEnum unknown)
        where TEnum : struct, Enum
    {
        if (string.IsNullOrEmpty(raw))
        {
            return unknown;
        }

        // "esmv_tax_verified" becomes "esmvtaxverified", which is then matched, ignoring case,
        // against enum names made of the same letters.
        var letters = raw.Replace("_", string.Empty, StringComparison.Ordinal).Replace("-", string.Empty, StringComparison.Ordinal);

        // Letters only, so a numeric string such as "3" never reaches Enum.TryParse, which would
        // accept it as an underlying value.
        if (letters.Length == 0 || !letters.All(char.IsAsciiLetter))
        {
            return unknown;
        }

        return Enum.TryParse<TEnum>(letters, ignoreCase: true, out var value) && Enum.IsDefined(value)
            ? value
            : unknown;
    }
}
