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

      // Finds the most derived override of JalvirelStart, including one inherited from an
      // intermediate class; the empty base implementation is not registered.
      MethodInfo method = GetType().GetMethod( "JalvirelStart", BindingFlags.NonPublic | BindingFlags.Instance );

      if ( method == null || method.DeclaringType == typeof( JalvirelComponent ) ) {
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
