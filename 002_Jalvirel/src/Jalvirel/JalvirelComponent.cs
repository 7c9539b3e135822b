using System;
using System.Reflection;
using UnityEngine;

namespace Jalvirel {
  /// <summary>
  /// Sets the order for JalvirelStart. Callbacks with no attribute use 0.
  /// </summary>
  public class CallOrderAttribute : Attribute {
    public int order;

    public CallOrderAttribute( int order = 0 ) {
      this.order = order;
    }
  }

  public abstract class JalvirelComponent : MonoBehaviour, IJalvirelComponent {

    protected JalvirelComponent() {
    }

    protected virtual void Awake() {

      // DeclaredOnly means only the most derived class's own JalvirelStart is found; an override
      // inherited from an intermediate class is not registered.
      MethodInfo method = GetType().GetMethod( "JalvirelStart", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly );

      if ( method == null ) {
        return;
      }

      int order;

      var attributes = method.GetCustomAttributes( typeof( CallOrderAttribute ), false );

      if ( attributes.Length == 1 ) {
        order = ( attributes[0] as CallOrderAttribute ).order;
      } else {
        order = 0;
      }

      // The delegate is virtual, so the most derived override runs.
      JalvirelCoreSystems.Instance.orderedOnStartCallbacks.Register( JalvirelStart, order );
    }

    protected virtual void JalvirelStart() {
    }

  }
}
