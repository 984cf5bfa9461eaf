// Stand-in for the Hostpanel plugin SDK (Hostpanel.Sdk.Plugins.Enums), which no registry serves:
// the host program that loads this plugin is not rebuilt, only the members that the plugin calls.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>The host's reasons for a payment to fail.</summary>
public enum PaymentFailureReason
{
    Unknown,
    Expired,
    Suspicious,
    Declined,
    ExpiredInstrument,
    InvalidDetails,
    InsufficientFunds,
    NotPermitted,
    Unsupported,
    Unavailable
}

/// <summary>Where a payment stands for the host.</summary>
public enum GatewayPaymentState
{
    Pending,
    Paid,
    Failed
}

/// <summary>Whether a plugin can do its work.</summary>
public enum PluginHealth
{
    Ok,
    Error
}

/// <summary>How a cancel ended.</summary>
public enum PaymentCancelOutcome
{
    Cancelled,
    AlreadyCancelled,
    NotCancellable
}
