using Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions;

/// <summary>
///     A Paddle call that did not give what was asked, raised under the name of the step it was
///     born in (a <see cref="Domain.PaddleOperations" /> text).
/// </summary>
internal sealed class PaddleApiException(
    string operation,
    PaddleFailureKind kind,
    int? httpStatus = null,
    string? errorCode = null,
    Exception? inner = null)
    : Exception(MessageFor(operation, kind, httpStatus, errorCode), inner)
{
    /// <summary>How the call came unstuck.</summary>
    public PaddleFailureKind Kind { get; } = kind;

    /// <summary>The HTTP status Paddle answered with, when it answered.</summary>
    public int? HttpStatus { get; } = httpStatus;

    /// <summary>Paddle's own error code from the answer's body, when it gave one.</summary>
    public string? ErrorCode { get; } = errorCode;

    /// <summary>For example "Paddle create refund failed: Refused (HTTP 403, forbidden)".</summary>
    private static string MessageFor(string operation, PaddleFailureKind kind, int? httpStatus, string? errorCode)
    {
        var details = string.Join(", ", new[] { httpStatus is { } status ? "HTTP " + status : null, errorCode }
            .Where(part => !string.IsNullOrEmpty(part)));

        return $"Paddle {operation} failed: {kind}" + (details.Length > 0 ? $" ({details})" : string.Empty);
    }
}
