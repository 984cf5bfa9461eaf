namespace Renrelia.Hostpanel.Plugins.Paddle.Infrastructure.Exceptions.Enums;

/// <summary>How a Paddle call came unstuck.</summary>
internal enum PaddleFailureKind
{
    /// <summary>
    /// Starts at 1, so an unset, zero value is none of these kinds of failure.
    /// </summary>
    Transport = 1,        // couldn't reach Paddle at all
    Refused = 2,          // Paddle answered, but said no
    UnreadableAnswer = 3, // the answer wasn't in a shape we understand
    IncompleteRefundList = 4, // the list of refunds came back incomplete
    RefundNotDone = 5,    // the refund was not carried out
    NotFound = 6,         // what was asked for wasn't there
    NotCanceled = 7,      // the cancel did not go through
}
