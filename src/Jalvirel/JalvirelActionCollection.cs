/*
 * A serializable, named list of JalvirelAction entries that works as both a generic and a
 * non-generic IList, keeping all storage in an inner List. It can run every action in order, run
 * one by index, or select actions by the type of their current data. Removing, clearing and
 * replacing through the indexer call Destroy on the entry that leaves. Adding, inserting and the
 * non-generic Remove do not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvirel {

  [Serializable]
  public class JalvirelActionCollection : IList<JalvirelAction>, IList {

    public String Name;

    [SerializeField]
    private List<JalvirelAction> actions;

    public JalvirelActionCollection() {
      this.actions = new List<JalvirelAction>();
    }

    public JalvirelActionCollection( String name ) : this() {
      this.Name = name;
    }

    public void PerformActions() {
      actions.ForEach(delegate( JalvirelAction action ) { action.PerformAction(); });
    }

    public void PerformAction( int index ) {
      actions[index].PerformAction();
    }

    /// <summary>
    /// Skips null entries, so callbacks such as the one in Clear only receive real actions.
    /// </summary>
    public void ForEach( Action<JalvirelAction> actionToPerform ) {
      foreach( JalvirelAction action in actions ) {
        if ( action != null ) {
          actionToPerform( action );
        }
      }
    }

    /// <summary>
    /// Compares CurrentAction.Type to typeof(T) for equality, so entries recorded under a subclass
    /// of T are left out.
    /// </summary>
    public IEnumerable<T> GetActionsOfType<T>() where T : JalvirelBaseActionType {
      return actions.Where( action => action.CurrentAction.Type == typeof(T) ).Select( action => action.CurrentAction.Data as T );
    }

    #region Interface implementations

    public void Add( JalvirelAction item ) {
      actions.Add( item );
    }

    /// <summary>
    /// Wraps the data in a new JalvirelAction tagged with the data's runtime type, appends it and
    /// returns the wrapper.
    /// </summary>
    public JalvirelAction Add( JalvirelBaseActionType actionData ) {
      JalvirelAction ret = new JalvirelAction( actionData.GetType(), actionData );
      actions.Add( ret );
      return ret;
    }

    /// <summary>
    /// Destroys each non-null entry before emptying the list. Being explicit, it is reached only
    /// through ICollection&lt;JalvirelAction&gt; or IList.Clear.
    /// </summary>
    void ICollection<JalvirelAction>.Clear() {
      ForEach( action => action.Destroy() );
      actions.Clear();
    }

    public bool Contains( JalvirelAction item ) {
      return actions.Contains( item );
    }

    public void CopyTo( JalvirelAction[] array, int arrayIndex ) {
      actions.CopyTo( array, arrayIndex );
    }

    public int Count {
      get {
        return actions.Count;
      }
    }

    public bool IsReadOnly {
      get {
        return ( (ICollection<JalvirelAction>)actions ).IsReadOnly;
      }
    }

    /// <summary>
    /// The item is destroyed before the lookup, even when it is not in the list and false is
    /// returned.
    /// </summary>
    public bool Remove( JalvirelAction item ) {
      if ( item != null ) {
        item.Destroy();
      }
      return actions.Remove( item );
    }

    public IEnumerator<JalvirelAction> GetEnumerator() {
      return actions.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return actions.GetEnumerator();
    }

    public int IndexOf( JalvirelAction item ) {
      return actions.IndexOf( item );
    }

    public void Insert( int index, JalvirelAction item ) {
      actions.Insert( index, item );
    }

    /// <summary>
    /// A bad index throws ArgumentOutOfRangeException at the first access, before anything is
    /// destroyed.
    /// </summary>
    public void RemoveAt( int index ) {
      if ( actions[index] != null ) {
        actions[index].Destroy();
      }
      actions.RemoveAt( index );
    }

    public JalvirelAction this[int index] {
      get {
        return actions[index];
      }
      // The action being replaced is destroyed, unless the same instance is assigned back.
      set {
        if ( actions[index] != null && actions[index] != value ) {
          actions[index].Destroy();
        }
        actions[index] = value;
      }
    }

    /// <summary>
    /// Goes straight to the inner list, so nothing is destroyed, and a value of another type is
    /// rejected by List's own type check.
    /// </summary>
    int IList.Add( object value ) {
      return ( (IList)actions ).Add( value );
    }

    void IList.Clear() {
      ( (ICollection<JalvirelAction>)this ).Clear();
    }

    bool IList.Contains( object value ) {
      return ( (IList)actions ).Contains( value );
    }

    int IList.IndexOf( object value ) {
      return ( (IList)actions ).IndexOf( value );
    }

    void IList.Insert( int index, object value ) {
      ( (IList)actions ).Insert( index, value );
    }

    bool IList.IsFixedSize {
      get {
        return ( (IList)actions ).IsFixedSize;
      }
    }

    /// <summary>
    /// Unlike the generic Remove, this leaves the removed entry undestroyed.
    /// </summary>
    void IList.Remove( object value ) {
      ( (IList)actions ).Remove( value );
    }

    object IList.this[int index] {
      get {
        return this[index];
      }
      set {
        // A value that is not an JalvirelAction is stored as null, after the old entry is
        // destroyed.
        this[index] = value as JalvirelAction;
      }
    }

    void ICollection.CopyTo( Array array, int index ) {
      ( (ICollection)actions ).CopyTo( array, index );
    }

    bool ICollection.IsSynchronized {
      get {
        return ( (ICollection)actions ).IsSynchronized;
      }
    }

    object ICollection.SyncRoot {
      get {
        return ( (ICollection)actions ).SyncRoot;
      }
    }

    #endregion

    /// <summary>
    /// Returns a new array, so later changes to the collection do not show in it.
    /// </summary>
    public JalvirelAction[] ToArray() {
      return actions.ToArray();
    }

  }
 

}
