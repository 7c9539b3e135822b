/*
 * Holds one shared, zero-capacity ItemState list for callers needing an empty list.
 */
using Jalvirel;
using System.Collections.Generic;

namespace Jalvirel.Serialization {
  public static class ISerializableActionUtils {
    public static List<ItemState> EmptyItemStateList = new List<ItemState>( 0 );
  }
}
