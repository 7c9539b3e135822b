using System;
using UnityEngine;

namespace Jalvirel {
  /// <summary>
  /// A base class for things in jalvirel that can fade in and out for various reasons ( VR canvases, loading bars, etc. )
  /// </summary>
  public abstract class JalvirelFadeable : JalvirelComponent {

    /// <summary>
    /// Controls when a Fadeable of this type is allowed to fade or block objects behind it
    /// </summary>
    public enum Visibility {
      // canvases never go away - ex. the vr menu, head up displays
      AlwaysVisible,
      // JalvirelMenus and scene dialogs fade away in certain situations
      WillFade,
      // Currently unsupported...Some types of fadeables can block objects behind them ( ex. a piece of 3d text in front of the player ). Unsupported on Canvases since they can only either be fully visible or fully transparent
      FadeAndBlockedByObjects
    }

    /// <summary>
    ///   Class defining options and settings for fading
    /// </summary>
    [Serializable]
    public class FadeSettings {

      /// <summary>
      /// Defaults: fade in from 0.5 to 1 unit away and fade out from 90 to 100 units away.
      /// </summary>
      public bool fadeWithDistance = true;
      public Range fadeInRange = new Range( 0.5f, 1 );
      public Range fadeOutRange = new Range( 90, 100 );

      public bool fadeWithAngle;

      public float angleForFullyVisible = 10;
      public float angleForFullyFaded = 90;
      /// <summary>
      /// 0 lets the angle fade go fully transparent.
      /// </summary>
      public float minAlphaWhenAngleFaded;

      public float minAlphaWhenDistanceFaded;
    }

    /// <summary>
    /// Whether or not this object is using custome fade settings instead of the global ones
    /// </summary>
    public bool overrideGlobalFadeSettings = false;

    [SerializeField]
    private Visibility _visibility = Visibility.WillFade;
    /// <summary>
    /// Always visible Menus are for menus that are never in the scene unless explicitly deactivated.
    /// In Unity, 3d text can block objects in a scene, but text on UI canvases cannot due to the nature of UI canvases ( always visible or not ).
    /// </summary>
    public virtual Visibility visibility {
      get {
        return _visibility;
      }
      set { _visibility = value; }
    }

    [SerializeField]
    private FadeSettings customFadeSettings = new FadeSettings();

    /// <summary>
    /// Returns the configured fade settings for this object - which could be this object's custom settings, or the global ones for all fadeables by default
    /// </summary>
    public FadeSettings overriddenFadeSettings {
      get {
        // When not overridden this reads scene-wide settings, so changing them affects every
        // fadeable that shares them.
        return overrideGlobalFadeSettings ? customFadeSettings : JalvirelSceneManager.Instance.globalFadeSettings;
      }
    }

    protected virtual void Update() {
    }

    /// <summary>
    /// Receives an alpha in the range 0 to 1. Implementations decide how it is shown.
    /// </summary>
    protected abstract void UpdateFade( float alpha );
  }

}
