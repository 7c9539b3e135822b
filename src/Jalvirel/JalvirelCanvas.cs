using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel {
  /// <summary>
  /// All canvases use this class to handle showing/hiding, or changing their fades
  /// </summary>
  [DisallowMultipleComponent]
  public abstract class JalvirelCanvas : JalvirelFadeable, IActionOriginator {

    public Canvas canvas;
    public CanvasGroup canvasFadeGroup;
    public JalvirelActionCollection toggleOnActions = new JalvirelActionCollection();
    public JalvirelActionCollection toggleOffActions = new JalvirelActionCollection();
    public JalvirelActionCollection onAwakeActions = new JalvirelActionCollection();

    /// <summary>
    /// Some canvases can be set to always face the player
    /// </summary>
    public bool isBillboarded = true;
    /// <summary>
    /// Some canvases can be billboarded except for an axis (typically the X axis)
    /// </summary>
    public bool lockXrotation = false;

    #region Serialized fields

    /// <summary>
    /// Serialized directly, so setting it in the inspector bypasses the IsHUD setter and its
    /// transform caching.
    /// </summary>
    [SerializeField]
    private bool _isHUD = false;
    /// <summary>
    /// HUDs are always displayed in front of anything else.  They don't really exist in an actual location - they are overlays.  Some HUDs can actually be attached to a VR camera however.
    /// </summary>
    public Camera HUDCamera;
    /// <summary>
    /// This stores the transform information for the HUD, when HUD is turned on (since those values will change, yet they should be restored when not a HUD anymore)
    /// </summary>
    [SerializeField]
    protected RectTransformValues canvasRectTransformCached3DValues;

    #endregion

    #region Event handling

    /// <summary>
    /// -1 cannot be a real opacity, so the first LateUpdate always applies a fade.
    /// </summary>
    protected float currentOpacity = -1;
    protected GenericDelegate<bool> OnToggle = null;

    #endregion

    protected JalvirelCanvas() {
    }

    public virtual IEnumerable<JalvirelAction> GetActions() {
      // Used so that every action owned by the canvas can be enumerated together.
      return toggleOnActions.Concat( toggleOffActions ).Concat( onAwakeActions );
    }

    #region Mono

    protected virtual void Awake() {
      // Wiring the toggle actions here means toggles made by listeners in Start still run them.
      OnToggle += PerformActionsOnToggle;
      onAwakeActions.PerformActions();
    }

    protected virtual void Start() {
      JalvirelPlayerManager.Instance.RegisterForChangedCameraEvent( OnMainCameraChanged );
      // Applies the current camera immediately, because the registration only reports later
      // changes.
      OnMainCameraChanged( JalvirelPlayerManager.MainCamera );
      // Do this last in case it overrides OnMainCameraChanged
      visibility = visibility;
    }

    protected virtual void OnEnable() {
      // Fall back to the first canvas found on this object or its children
      if ( canvas == null ) {
        // Throws if there is no Canvas on this object or its children, including inactive ones.
        canvas = base.gameObject.GetComponentsInChildren<Canvas>( true )[0];
      }
    }

    protected virtual void OnDisable() {
    }

    protected virtual void OnDestroy() {
      OnDisable();
      // Guards against recreating or touching the player manager while the scene is tearing down.
      if ( JalvirelPlayerManager.IsInstantiated ) {
        JalvirelPlayerManager.Instance.UnregisterForChangedCameraEvent( OnMainCameraChanged );
      }
    }

    #endregion //Mono

    #region Properties

    /// <summary>
    /// Whether or not the canvas is considered a HUD.  HUDs are always rendered in front of everything else, and don't exist in an actual space - they are overlays.
    /// </summary>
    public bool IsHUD {
      get {
        return _isHUD;
      }
      set {
        // Returning early keeps a repeated assignment of true from overwriting the cached 3D
        // transform with HUD values.
        if ( _isHUD == value ) {
          return;
        }
        _isHUD = value;
        // We cache its previous transform in case we change isHUD back to false again, so we can restore its transform
        if ( _isHUD ) {
          canvasRectTransformCached3DValues = new RectTransformValues( canvas.transform as RectTransform );
        }
        // if we are switching back to false
        else {
          canvasRectTransformCached3DValues.ApplyTo( canvas.transform as RectTransform );
        }
        bool vrSetup = JalvirelInputManager.Instance.IsVRSetUpThisScene;
        // In VR a screen-space overlay cannot be seen in the headset, so HUDs stay in world space
        // and are positioned each frame instead.
        canvas.renderMode = ( IsHUD && !vrSetup ) ? RenderMode.ScreenSpaceOverlay : RenderMode.WorldSpace;
      }
    }

    //Unity canvases don't support OnBecameInvisible, so we need to just update the materials to make the canvas hidden
    public override JalvirelFadeable.Visibility visibility {
      get {
        if ( IsHUD ) {
          // HUDs never fade, whatever value is stored.
          return Visibility.AlwaysVisible;
        }
        return base.visibility;
      }
      set {
        // Requires a GraphicRaycaster on the canvas object, otherwise this throws.
        bool fullBlock = ( value == Visibility.FadeAndBlockedByObjects );
        // We need this GraphicRaycaster so that other UI objects are blocked by nenus behind them
        GraphicRaycaster graphicRaycaster = canvas.GetComponent<GraphicRaycaster>();
        graphicRaycaster.blockingObjects = fullBlock ? GraphicRaycaster.BlockingObjects.All : GraphicRaycaster.BlockingObjects.None;
        // We need to explicitly hide text with an overlay so it doesn't stick through the player
        foreach ( Graphic thisGraphic in canvas.GetComponentsInChildren<Graphic>( true ) ) {
          Material mat = ( thisGraphic is Text ) ? JalvirelSceneManager.Instance.FontOverlayMaterial : JalvirelSceneManager.Instance.ImageOverlayMaterial;
          // Only default or overlay materials are swapped, so custom materials that someone
          // assigned are preserved.
          if ( thisGraphic.material == null || thisGraphic.material == thisGraphic.defaultMaterial || thisGraphic.material == mat ) {
            thisGraphic.material = fullBlock ? null : mat;
          }
        }
        base.visibility = value;
      }
    }

    #endregion //Properties

    #region Methods

    public virtual void Toggle() {
      bool toOn = !canvasIsActive;
      Toggle( toOn );
    }

    public virtual void Toggle( bool toOn ) {
      if ( toOn == canvasIsActive ) {
        return;
      }
      // Deactivates the whole object, which also stops LateUpdate until it is shown again.
      base.gameObject.SetActive( toOn );
      if ( OnToggle != null ) {
        OnToggle( toOn );
      }
    }

    /// <summary>
    /// Removing before adding keeps the listener from being registered twice.
    /// </summary>
    public virtual void Toggle( GenericDelegate<bool> listener, bool? toOn ) {
      if ( listener != null ) {
        OnToggle -= listener;
        OnToggle += listener;
      }
      if ( toOn != null ) {
        Toggle( toOn.Value );
      } else {
        Toggle();
      }
    }

    public void RegisterForToggleEvents( GenericDelegate<bool> listener ) {
      OnToggle -= listener;
      OnToggle += listener;
    }

    public void UnRegisterForToggleEvents( GenericDelegate<bool> listener ) {
      OnToggle -= listener;
    }

    protected void PerformActionsOnToggle( bool toOn ) {
      if ( toOn ) {
        toggleOnActions.PerformActions();
      } else {
        toggleOffActions.PerformActions();
      }
    }

    public virtual bool canvasIsActive {
      get {
        return base.gameObject.activeSelf;
      }
    }

    protected virtual void LateUpdate() {
      if ( Application.isPlaying ) {
        Camera cam = JalvirelPlayerManager.MainCamera;
        // If we are a HUD in VR (but not the VR HUD), we base our placement off of the HUDCamera instead of the main camera (since the VR HUD needs to be at more specific logical points)
        var relevantCameraTransform = ( IsHUD && HUDCamera != null ) ? HUDCamera.transform : cam.transform;
        bool vrSetup = JalvirelInputManager.Instance.IsVRSetUpThisScene;
        #region In VR, the HUD Needs to stay front and center at all times, and be cut off from player control
        if ( IsHUD ) {
          if ( vrSetup ) {
            UpdateCanvasPositionForVRHUD();
          }
        }
        #endregion
        #region If the canvas is billboarded, make sure it is looking directly at the camera
        else if ( isBillboarded && ( transform.position != relevantCameraTransform.position ) ) {
          // Set rotation so that it is directly facing the camera
          try {
            // Look rotation with the given direction gives us the desired rotation
            Vector3 eulerAngles = Quaternion.LookRotation( transform.position - relevantCameraTransform.position ).eulerAngles;
            // We can lock the X rotation of the canvas (some people prefer this for aesthetic reasons)
            if ( lockXrotation ) {
              eulerAngles.x = 0; // Lock to be upright
            }
            // Apply the rotation to the transform
            transform.eulerAngles = eulerAngles;
          }
          // We will get a zero direction error if the camera is directly on top of the canvas
          catch ( Exception ) {
          }
        }
        #endregion
        float previousOpacity = currentOpacity;
        calculateUpdatedOpacity( relevantCameraTransform.position, relevantCameraTransform.forward );
        // Fades are only pushed when the value changes, to avoid per-frame CanvasGroup writes.
        if ( currentOpacity != previousOpacity ) {
          UpdateFade( currentOpacity );
        }
      }
    }
      
    /// <summary>
    /// Example with the defaults: at distance 0.75 the fade-in range 0.5 to 1 gives 0.5; with
    /// minAlpha 0.2 this becomes 0.2 + 0.8 * 0.5 = 0.6. The angle fade then multiplies this value.
    /// </summary>
    public virtual float calculateUpdatedOpacity( Vector3 cameraPosition, Vector3 cameraForwardDir, bool isDebug = false ) {

      #region calculate the new opacity based on distance measures
      if ( visibility == Visibility.AlwaysVisible ) {
        currentOpacity = 1;
      } else {
        float distanceFromCamera = Vector3.Distance( transform.position, cameraPosition );
        #region calculate the distance based
        FadeSettings fadeSettings = overriddenFadeSettings;
        var useDistanceFade = fadeSettings.fadeWithDistance;
        if ( useDistanceFade ) {
          // The bands are checked in order, so the ranges are assumed to be ascending and not
          // overlapping.
          if ( distanceFromCamera < fadeSettings.fadeInRange.Min ) {
            currentOpacity = 0;
          } else if ( distanceFromCamera < fadeSettings.fadeInRange.Max ) {
            // A range with Min equal to Max would divide by zero here, but this branch is only
            // reached when distance is at least Min and below Max, so it does not happen.
            currentOpacity = fadeSettings.fadeInRange.FractionOfRangeAt( distanceFromCamera );
          } else if ( distanceFromCamera < fadeSettings.fadeOutRange.Min ) {
            currentOpacity = 1;
          } else if ( distanceFromCamera < fadeSettings.fadeOutRange.Max ) {
            currentOpacity = 1 - fadeSettings.fadeOutRange.FractionOfRangeAt( distanceFromCamera );
          } else {
            currentOpacity = 0;
          }
          currentOpacity = Mathf.Clamp01( currentOpacity );
          // reel in the range by the specified minAlphaWhenDistanceFaded
          float minAlpha = fadeSettings.minAlphaWhenDistanceFaded;
          currentOpacity = minAlpha + ( 1 - minAlpha ) * currentOpacity;
        } else {
          currentOpacity = 1;
        }
        #endregion
        #region calculate the angle based
        var useAngleFade = fadeSettings.fadeWithAngle;
        // An opacity of exactly zero skips the angle check, though a non-zero distance minAlpha
        // keeps it above zero.
        if ( currentOpacity > 0 && useAngleFade ) {
          // If angle fade measure is set on, update opacity so it fades according to the viewers angle of sight
          float lowerAngle = fadeSettings.angleForFullyVisible;
          float upperAngle = fadeSettings.angleForFullyFaded;
          float minAlpha = fadeSettings.minAlphaWhenAngleFaded;
          float angle = Vector3.Angle( cameraForwardDir, transform.position - cameraPosition );
          // Example: with a fully visible angle of 10, a fully faded angle of 90 and a viewing
          // angle of 50, lerp is 0.5, so the factor is 0.5 before the minAlpha is applied.
          float lerp = Mathf.Clamp01( ( angle - lowerAngle ) / ( upperAngle - lowerAngle ) );
          float newTransparency = 1 - lerp;
          // reel in the alpha according to the min alpha specified
          newTransparency = minAlpha + ( 1 - minAlpha ) * newTransparency;
          // Multiply the previous transparency with the new one (since we don't want to override the previous transparency with our new transparency calculation)
          currentOpacity *= newTransparency;
        }
        #endregion
      }
      return currentOpacity;
      #endregion

    }

    /// <summary>
    /// Update the fade of the canvasFadeGroup
    /// </summary>
    /// <param name="alpha"></param>
    protected override void UpdateFade( float alpha ) {
      if ( canvasFadeGroup == null ) {
        Debug.LogWarning( "The canvas fade group is not set for this Jalvirel Canvas.  The canvas won't be able to fade.", this );
        return;
      }
      canvasFadeGroup.alpha = alpha;
      // Below 0.01 the group is deactivated so nearly invisible UI neither renders nor takes
      // raycasts.
      canvasFadeGroup.gameObject.SetActive( alpha > 0.01f );
    }

    /// <summary>
    /// This sits the canvas at an appropriate place in front of the player in VR.  Used for HUDs where we don't want to use the VR transformation defaults (because those are used for other things)
    /// </summary>
    protected virtual void UpdateCanvasPositionForVRHUD() {
      Transform cameraTransform = JalvirelPlayerManager.MainCameraTrans;
      // Keep the HUD parallel with the ground at all times
      var cameraRotationEulers = cameraTransform.rotation.eulerAngles;
      // Dropping the roll keeps the HUD level when the head tilts sideways.
      cameraRotationEulers.z = 0;
      // Update rotation to be pararallel to the ground and towards the camera
      transform.rotation = Quaternion.Euler( cameraRotationEulers );
      // Position it a unit in front of the player
      transform.position = cameraTransform.position + cameraTransform.forward;
    }

    /// <summary>
    /// Show or hide a HUD depending on whether its HUD camera is the new main camera
    /// </summary>
    /// <param name="newMainCam"></param>
    private void OnMainCameraChanged( Camera newMainCam ) {
      if ( IsHUD ) {
        if ( HUDCamera != null ) {
          JalvirelDebug.LogVerbose( "Updating camera for " + name + " to " + newMainCam, gameObject );
          bool toOn = ( HUDCamera == newMainCam );
          // Menus also toggle displays completely
          if ( this is JalvirelMenu ) {
            ( this as JalvirelMenu ).ToggleMenuEntirely( toOn );
          }
          // HUD canvases just toggle their active state
          else if ( toOn != canvasIsActive ) {
            JalvirelDebug.Log( "Toggling canvas " + name + " because the camera it is tied to is off", gameObject );
            Toggle( toOn );
          }
        }
      }
    }
    #endregion

  }
}
