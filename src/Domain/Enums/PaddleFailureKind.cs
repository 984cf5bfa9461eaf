/*
 * Lists kinds of failure with explicit values from one; zero has no name.
 */
namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

internal enum PaddleFailureKind
{
    Transport = 1,
    Refused = 2,
    UnreadableAnswer = 3,
    IncompleteRefundList = 4,
    RefundNotDone = 5,
    NotFound = 6
}
