/*
 * Attaches a tooltip string to a class, struct or enum; subclasses do not inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false, AllowMultiple = false)]
public class TypeTooltipAttribute : Attribute {
  public readonly string Tooltip;
  public TypeTooltipAttribute( string Tooltip ) {
    this.Tooltip = Tooltip;
  }
}
