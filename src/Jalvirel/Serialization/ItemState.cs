/*
 * Base for serializable item states: each subclass supplies typed equality, a hash code consistent
 * with it, JSON serialization, and a way to apply itself back to its target.
 */
using UnityEngine;
using System;
using JsonFx.Json;

namespace Jalvirel.Serialization
{
    public abstract class ItemState: IEquatable<ItemState>
    {
        public string guid;
        protected  const bool prettyPrint = false;


        public abstract bool Equals(ItemState other);
        public override bool Equals(object obj)
        {
            var o = obj as ItemState;
            if (o == null)
                return false;
            return this.Equals(o);
        }



        public abstract override int GetHashCode();
        public abstract string Serialize(bool useTypeHinting = false);
        public abstract bool ApplyModificationBackToTarget();
    }
}
