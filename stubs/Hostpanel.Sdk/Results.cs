// Stand-in for the hosting panel's plug-in SDK: only the members this plug-in calls.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Results;

/// <summary>An operation's outcome with its value, or the reason it was refused.</summary>
public sealed record ValueResult<T, TReason>(PanelOperationOutcome Outcome, T? Value, TReason? Reason)
    where T : class
    where TReason : struct, Enum
{
    public static ValueResult<T, TReason> Done(T value) => new(PanelOperationOutcome.Done, value, null);

    public static ValueResult<T, TReason> AlreadyDone(T value) => new(PanelOperationOutcome.AlreadyDone, value, null);

    public static ValueResult<T, TReason> NotFound() => new(PanelOperationOutcome.NotFound, null, null);

    public static ValueResult<T, TReason> Refused(TReason reason) => new(PanelOperationOutcome.Refused, null, reason);
}

/// <summary>The outcome of an action that returns no value.</summary>
public sealed record PanelActionResult(PanelOperationOutcome Outcome, PanelRefusalReason? Reason)
{
    public static PanelActionResult Done() => new(PanelOperationOutcome.Done, null);

    public static PanelActionResult AlreadyDone() => new(PanelOperationOutcome.AlreadyDone, null);

    public static PanelActionResult Pending() => new(PanelOperationOutcome.Pending, null);

    public static PanelActionResult NotFound() => new(PanelOperationOutcome.NotFound, null);

    public static PanelActionResult Refused(PanelRefusalReason reason) => new(PanelOperationOutcome.Refused, reason);
}

/// <summary>The outcome of a server connection test.</summary>
public sealed record PanelConnectionTestResult(PanelConnectionOutcome Outcome)
{
    public static PanelConnectionTestResult Connected() => new(PanelConnectionOutcome.Connected);

    public static PanelConnectionTestResult Failed(PanelConnectionOutcome outcome) => new(outcome);
}
