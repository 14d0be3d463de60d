/*
 * Carries one upgrade progress snapshot: state, percent and optional error text. Instances compare
 * by value across these three fields.
 */
using System;

namespace Obrotec.Sdk.Upgraders;

public class UpgradeProgressEventArgs : EventArgs, IEquatable<UpgradeProgressEventArgs>
{
    public UpgradeProgressEventArgs(UpgradeState state, int progressPercent, string? errorMessage = null)
    {
        State = state;
        ProgressPercent = progressPercent;
        ErrorMessage = errorMessage;
    }

    public UpgradeState State { get; private set; }
    public int ProgressPercent { get; private set; }
    public string? ErrorMessage { get; private set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as UpgradeProgressEventArgs);
    }

    /// <summary>
    /// A null argument is unequal, and the same reference is equal without comparing fields.
    /// GetHashCode combines the same three fields, so equal instances hash alike.
    /// </summary>
    public bool Equals(UpgradeProgressEventArgs? other)
    {
        return other is not null && (
               ReferenceEquals(this, other) || (
               State == other.State &&
               ProgressPercent == other.ProgressPercent &&
               ErrorMessage == other.ErrorMessage));
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(State, ProgressPercent, ErrorMessage);
    }
}
