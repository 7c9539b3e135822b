using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel {
  /// <summary>
  /// A Triggered object is any jalvirel object that calls up an action when a certain object interacts with it.  Grabbing for hotspots, hovering over items, etc.
  /// </summary>
  [RequireComponent( typeof( Collider ) )]
  public abstract class JalvirelTriggeredObject : JalvirelComponent {
    /// <summary>
    /// The way the player can trigger things.
    /// Box uses a box collider, Sphere uses a sphere collider, and Mesh uses a mesh collider.  If you don't need a mesh collider, you will save performance
    /// by using a box or sphere.
    /// </summary>
    public enum TriggerType : int {
      Box,
      Sphere,
      Mesh
    }
    #region Properties

    #region Fields
    [SerializeField]
    private JalvirelTriggeredObject.TriggerType _triggerType;
    #endregion Fields

    /// <summary>
    /// The way the player can trigger things.
    /// Box uses a box collider, Sphere uses a sphere collider, and Mesh uses a mesh collider.  If you don't need a mesh collider, you will save performance
    /// by using a box or sphere.
    /// </summary>
    public JalvirelTriggeredObject.TriggerType triggerType {
      get { return _triggerType; }
      set {
        if ( value != _triggerType ) {
          _triggerType = value;
          // update collider
          Collider oldTrigger = GetComponent<Collider>();
          Collider newTrigger;
          switch ( _triggerType ) {
            case TriggerType.Box:
              newTrigger = base.gameObject.AddComponent<BoxCollider>();
              break;
            case TriggerType.Sphere:
              newTrigger = base.gameObject.AddComponent<SphereCollider>();
              break;
            case TriggerType.Mesh:
              newTrigger = base.gameObject.AddComponent<MeshCollider>();
              ( newTrigger as MeshCollider ).convex = true; // We need this for triggers
              break;
            default:
              JalvirelDebug.LogError( "Unknown trigger type!  Please contact the developers.", gameObject );
              newTrigger = base.gameObject.AddComponent<BoxCollider>();
              break;
          }
          newTrigger.isTrigger = true;
          // Outside play mode the old collider is removed immediately, so the object keeps a single collider.
          if ( Application.isPlaying ) {
            Destroy( oldTrigger );
          } else {
            DestroyImmediate( oldTrigger );
          }
        }
      }
    }
    #endregion Properties

    #region Methods

    #region Mono
    private void OnDrawGizmos() {
      Gizmos.color = Color.green;
      Collider collider = GetComponent<Collider>();
      if ( collider is BoxCollider ) {
        BoxCollider boxCollider = collider as BoxCollider;
        Gizmos.matrix = base.transform.localToWorldMatrix;
        Gizmos.DrawWireCube( boxCollider.center, boxCollider.size );
      } else if ( collider is SphereCollider ) {
        SphereCollider sphereCollider = collider as SphereCollider;
        Vector3 scale = base.transform.localScale;
        // A sphere collider scales by the largest axis, so the gizmo matches the physical radius.
        float maxScale = sphereCollider.radius * Mathf.Max( new float[] { scale.x, scale.y, scale.z } );
        Gizmos.DrawWireSphere( base.transform.TransformPoint( sphereCollider.center ), maxScale );
      }
    }

    /// <summary>
    /// OnTriggerEnter, OnTriggerExit, etc can be called multiple times in a single instance of a trigger.  Anything in any game engine
    /// needs to ignore triger enter/exit calls it doesn't care about.  This is a good place to look
    /// for that if things are going wrong and acting like onEnter or exit is being called twice
    /// </summary>
    /// <param name="col"></param>
    protected virtual void OnTriggerEnter( Collider col ) {
    }

    protected virtual void OnTriggerExit( Collider col ) {
    }

    #endregion Mono
    #endregion Methods
  }
}
