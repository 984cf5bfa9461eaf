using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>Moves a minor-unit money amount to and from the text form Paddle uses.</summary>
/// <remarks>Culture-pinned in both directions: Paddle's wire format is ASCII digits, so a thread
/// culture that formats or parses differently would corrupt a comparison.</remarks>
internal static class PaddleAmounts
{
    /// <summary>Formats a positive minor-unit amount for Paddle.</summary>
    /// <param name="amountMinor">The amount in minor units.</param>
    /// <returns>The amount as Paddle's ASCII string.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The amount is zero or negative.</exception>
    public static string ToText(long amountMinor)
    {
        // Zero is rejected along with negatives, so every amount sent to Paddle is at least 1
        // minor unit.
        if (amountMinor <= 0) throw new ArgumentOutOfRangeException(nameof(amountMinor), amountMinor, "An amount must be positive.");
        // Invariant culture gives the same ASCII digits whatever the thread culture, e.g. 1999
        // becomes "1999". ToMinor parses that form back with NumberStyles.None.
        return amountMinor.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Parses a Paddle minor-unit amount without throwing on a malformed one.</summary>
    /// <param name="text">The amount as Paddle sent it.</param>
    /// <returns>The amount, or <see langword="null" /> when it is not a valid integer.</returns>
    public static long? ToMinor(string text)
        => long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
}
