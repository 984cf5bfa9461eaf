using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
/// The slice of a Paddle notification the inbound handler reads. Everything
/// else in the body — ids, amounts, buyer details — stays unread, because
/// this account's payment terms come off the stored order rather than the
/// payload.
/// </summary>
/// <remarks>
/// Paddle retries a non-2xx response for days afterwards; the handler
/// answers those with precise status codes, so a wrong mapping here turns
/// into a stuck queue rather than a dropped event.
/// </remarks>
/// <param name="Type">Which of Billing's events arrived; unclassified money events stay <c>Unknown</c>.</param>
/// <param name="OrderId">
/// The Paddle transaction the event concerns, which the host reads again:
/// <c>data.id</c> on a transaction event, <c>data.transaction_id</c> on
/// <c>adjustment.updated</c>.
/// </param>
/// <param name="AdjustmentStatus">
/// Set on <c>adjustment.updated</c>, null everywhere else; the handler
/// warns of a refund reaching <c>PaddleAdjustmentStatus.Rejected</c>.
/// </param>
internal sealed record PaddleWebhookEvent(
    PaddleEventType Type,
    string? OrderId,
    PaddleAdjustmentStatus? AdjustmentStatus);

/// <summary>
/// Paddle's notification signature check: parts separated by semicolons, the
/// timestamp under <c>ts=</c>, one or more hex HMAC-SHA256
/// candidates under <c>h1=</c> (more than one while the signing secret is
/// being rotated), and
/// <c>"{ts}:{raw body as received}"</c> under Paddle's shared secret.
/// </summary>
internal static class PaddleWebhookSignature
{
    /// <summary>The request header the signature travels in.</summary>
    public const string HeaderName = "Paddle-Signature";

    /// <summary>Accepted clock skew between the signed timestamp and now.</summary>
    private static readonly TimeSpan Tolerance = TimeSpan.FromMinutes(5);

    /// <summary>The range of UNIX seconds a <see cref="DateTimeOffset"/> can hold.</summary>
    private static readonly long FirstSecond = DateTimeOffset.MinValue.ToUnixTimeSeconds();

    private static readonly long LastSecond = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

    private const string TimestampPart = "ts";
    private const string SignaturePart = "h1";
    private const char PartSeparator = ';';
    private const char Separator = ':';
    private const char ValueSign = '=';
    private const StringSplitOptions PartOptions = StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries;

    /// <summary>
    /// True when some <c>h1</c> candidate equals, ignoring case, the hex
    /// HMAC-SHA256 of the signed timestamp, a colon and the body, and the
    /// timestamp lies within five minutes of <paramref name="now"/>. Every
    /// shape the header might take — empty, unknown parts, missing pair,
    /// stale timestamp, wrong secret — is false. The ts must be plain UNIX
    /// seconds: signs, whitespace and fractions are rejected rather than
    /// guessed at.
    /// </summary>
    public static bool IsValid(string header, ReadOnlySpan<byte> body, string secret, DateTimeOffset now)
    {
        // Both are checked before any parsing, so a blank secret never reaches the HMAC.
        if (string.IsNullOrWhiteSpace(header) || string.IsNullOrWhiteSpace(secret))
        {
            return false;
        }

        string? timestamp = null;
        var signatures = new List<string>();

        // With empty entries removed and entries trimmed, "ts=1; h1=ab;;" yields exactly the two
        // parts "ts=1" and "h1=ab".
        foreach (var part in header.Split(PartSeparator, PartOptions))
        {
            var equals = part.IndexOf(ValueSign);
            // A part with no '=' (-1) or with nothing before it (0) is skipped on its own rather
            // than failing the whole header.
            if (equals <= 0)
            {
                continue;
            }

            // Keys match ordinally, so "TS=" is ignored like any unknown key. A repeated ts keeps
            // the last value seen.
            switch (part[..equals])
            {
                case TimestampPart:
                    timestamp = part[(equals + 1)..];

                    break;

                case SignaturePart:
                    // Every h1 is kept, because during secret rotation only one of them matches.
                    signatures.Add(part[(equals + 1)..]);

                    break;
            }
        }

        // NumberStyles.None accepts digits only, so "+1", " 1" and "1.5" fail. Freshness is
        // checked before the HMAC is computed.
        if (timestamp is null ||
            !long.TryParse(timestamp, NumberStyles.None, CultureInfo.InvariantCulture, out var seconds) ||
            !IsFresh(seconds, now))
        {
            return false;
        }

        // The timestamp is signed as the header carried it, not re-rendered from seconds, so
        // leading zeros stay exactly as signed.
        var expected = Sign(timestamp, body, secret);

        return signatures.Any(signature => Matches(signature, expected));
    }

    /// <summary>
    /// Seconds outside the range <see cref="DateTimeOffset"/> can hold would
    /// make the conversion throw, so the range is checked before the skew.
    /// </summary>
    private static bool IsFresh(long seconds, DateTimeOffset now) =>
        seconds >= FirstSecond && seconds <= LastSecond &&
        (now - DateTimeOffset.FromUnixTimeSeconds(seconds)).Duration() <= Tolerance;

    /// <summary>
    /// HMAC-SHA256 keyed with the UTF-8 secret over
    /// <c>"{timestamp}:"</c> followed by the raw body bytes.
    /// </summary>
    private static byte[] Sign(string timestamp, ReadOnlySpan<byte> body, string secret)
    {
        // The body is copied as raw bytes and never decoded, so no re-encoding can change what is
        // hashed.
        var prefix = Encoding.UTF8.GetBytes(timestamp + Separator);
        var signed = new byte[prefix.Length + body.Length];
        prefix.CopyTo(signed, 0);
        body.CopyTo(signed.AsSpan(prefix.Length));

        return HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), signed);
    }

    /// <summary>
    /// Fixed-time equality over the two uppercase hex renderings (a
    /// candidate of any other length fails on its own).
    /// </summary>
    private static bool Matches(string signature, byte[] expected)
    {
        // ToHexString renders uppercase, so the candidate is upper-cased to compare without regard
        // to case. FixedTimeEquals returns false when the lengths differ.
        var hex = Encoding.UTF8.GetBytes(Convert.ToHexString(expected));

        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(signature.ToUpperInvariant()),
            hex);
    }
}
