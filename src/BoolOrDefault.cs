/*
 * Three-state flag: true, false, or fall back to a default value.
 */
using Oculus.Platform.Models;
using UnityEngine;

public enum BoolOrDefault
{
    True,
    False,
    DefaultValue
}
