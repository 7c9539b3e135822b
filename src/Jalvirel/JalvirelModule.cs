using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Jalvirel {
  /// <summary>
  /// Base for scene modules. The lifecycle hooks are public virtual so derived modules can override
  /// them and other code can call them.
  /// </summary>
  public abstract class JalvirelModule : JalvirelComponent {

    protected JalvirelModule() {
    }

    /// <summary>
    /// This is called after every other Game Object in the scene initializes ( Awake, OnEnable, and Start has been called for all of them ).
    /// It is intended to be the mechanism classes use to set themselves up in the environment.  By the time this is called, various
    /// informational classes such as the Scene Manager should be properly initialized.
    /// </summary>
    public virtual void Setup() {
    }

    public virtual void OnDestroy() {
    }

    public virtual void OnEnable() {
    }

    public virtual void OnDisable() {
    }

    public virtual void Start() {
    }

    public virtual void Update() {
    }
    
  }
}
