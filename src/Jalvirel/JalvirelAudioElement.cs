/*
 * Plays a 2D sound when a UI element is clicked or hovered. It uses the element's own clip, or the
 * scene manager's default when that clip is null, and plays nothing if both are absent. The logic
 * sits in extension methods on IJalvirelAudioElement so any type holding JalvirelAudioElementData
 * can reuse it. JalvirelAudioElement is one such component, passing Unity's pointer events to
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel {

  [Serializable]
  public class JalvirelAudioElementData {
    public AudioClip hoverClip = null;
    public AudioClip clickClip = null;
  }

  public static class JalvirelAudioElementMethods {
    /// <summary>
    /// eventData is not read; only the clip choice matters.
    /// </summary>
    public static void BaseOnPointerClick( this IJalvirelAudioElement element, PointerEventData eventData ) {
      AudioClip clip = ( element.audioElementData.clickClip != null ) ? element.audioElementData.clickClip : JalvirelSceneManager.Instance.DefaultClickSound;
      if ( clip != null ) {
        JalvirelAudioManager.PlayAudio2D( clip );
      }
    }

    public static void BaseOnPointerEnter( this IJalvirelAudioElement element, PointerEventData eventData ) {
      AudioClip clip = ( element.audioElementData.hoverClip != null ) ? element.audioElementData.hoverClip : JalvirelSceneManager.Instance.DefaultHoverSound;
      if ( clip != null ) {
        JalvirelAudioManager.PlayAudio2D( clip );
      }
    }
  }

  public class JalvirelAudioElement : JalvirelComponent,
  IJalvirelAudioElement,
  IPointerClickHandler,
  IPointerEnterHandler {

    [SerializeField]
    private JalvirelAudioElementData _audioElementData = new JalvirelAudioElementData();

    public JalvirelAudioElementData audioElementData {
      get { return _audioElementData; }
      set { _audioElementData = value; }
    }

    public void OnPointerClick( PointerEventData eventData ) {
      JalvirelAudioElementMethods.BaseOnPointerClick( this, eventData );
    }

    public void OnPointerEnter( PointerEventData eventData ) {
      JalvirelAudioElementMethods.BaseOnPointerEnter( this, eventData );
    }
  }
}
