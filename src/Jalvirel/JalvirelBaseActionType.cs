/*
 * Abstract base for action data: subclasses supply PerformAction, and the callback overloads run
 * it and then fire the finish callback at once.
 */
using UnityEngine;

namespace Jalvirel {
  public abstract class JalvirelBaseActionType {

    protected GenericCallbackHolder OnActionFinishedCallback;

    public abstract void PerformAction();

    protected JalvirelBaseActionType() {
    }

    public virtual void PerformAction( GenericDelegate OnActionFinishedCallback ) {
      GenericCallbackHolder customCallbackObject = new GenericCallbackHolder( OnActionFinishedCallback );
      PerformAction( customCallbackObject );
    }

    public virtual void PerformAction( GenericCallbackHolder OnActionFinishedCallback ) {
      PerformAction();
      if ( OnActionFinishedCallback != null ) {
        OnActionFinishedCallback.DoCallback();
      }
    }

    /// <summary>
    /// True by default, matching the base overloads' immediate callback.
    /// </summary>
    public virtual bool isInstantaneous {
      get {
        return true;
      }
    }

    public virtual void Destroy() {}


  }
}
