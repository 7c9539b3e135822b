/*
 * Attaches a display name to a class, plus an ordering value that defaults to -1 when none is
 * given.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class ActionDisplayNameAttribute : Attribute {
  public readonly string DisplayName;
  public readonly int OrderOverride = -1;
  public ActionDisplayNameAttribute( string DisplayName, int priority = -1 ) {
    this.DisplayName = DisplayName;
    this.OrderOverride = priority;
  }
}
