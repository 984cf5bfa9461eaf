namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
///     Which of Paddle's two environments the plugin talks to: each keeps its
///     own records and has its own address and its own key.
/// </summary>
internal enum PaddleMode
{
    /// <summary>
    ///     Paddle's test environment, where nobody's card is charged.
    /// </summary>
    Sandbox = 1,

    /// <summary>
    ///     The live environment, where the money actually moves.
    /// </summary>
    Live
}
