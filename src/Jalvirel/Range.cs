/*
 * Serializable float interval with inclusive and overlap tests, a linear position measure, and
 * implicit conversion to and from Vector2 as (Min, Max).
 */
using System;
using UnityEngine;

namespace Jalvirel {

  [Serializable]
  public struct Range {
    public float Min;
    public float Max;

    public Range( float min, float max ) {
      Min = min;
      Max = max;
    }

    public static Range Range0to1 {
      get {
        return new Range( 0f, 1f );
      }
    }

    public static Range Range0to0 {
      get {
        return new Range( 0f, 0f );
      }
    }

    public static Range Range1to1 {
      get {
        return new Range( 1f, 1f );
      }
    }

    /// <summary>
    /// Not clamped: for Range(0.5, 1), 0.75 gives 0.5 and 1.5 gives 2.
    /// </summary>
    public float FractionOfRangeAt( float value ) {
      return ( value - Min ) / ( Max - Min );
    }

    public bool Contains( float value ) {
      return value >= Min && value <= Max;
    }

    /// <summary>
    /// Uses strict comparisons, so ranges that only touch at an end do not overlap.
    /// </summary>
    public bool Overlaps( Range other ) {
      return other.Min < Max && other.Max > Min;
    }

    public static implicit operator Vector2( Range r ) {
      return new Vector2( r.Min, r.Max );
    }

    public static implicit operator Range( Vector2 v ) {
      return new Range( v.x, v.y );
    }
  }
}
