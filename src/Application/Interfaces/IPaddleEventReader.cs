using Renrelia.Hostpanel.Plugins.Paddle.Domain;

namespace Renrelia.Hostpanel.Plugins.Paddle.Application.Interfaces;

/// <summary>
///     Reads the fields this plugin needs from a Paddle event body.
/// </summary>
internal interface IPaddleEventReader
{
    /// <summary>
    ///     The event read from the body, or null when nothing could be read.
    /// </summary>
    PaddleWebhookEvent? Read(ReadOnlyMemory<byte> body);
}
