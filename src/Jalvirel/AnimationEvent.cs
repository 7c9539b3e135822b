/*
 * Plays named action sequences as an animator state's normalized time passes the points set in
 * actionSequenceEvents. Entering the state plays events at time 0 or below. Each update plays
 * events between the previous and the current time. Exiting before time 1 plays whatever is left.
 * lastNormalizedTime carries the window edge between these callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Jalvirel {

  public class AnimationEvent : StateMachineBehaviour {

    [Serializable]
    public class ActionSequenceEvent {
      public string ActionSequenceName;
      public float NormalizedTime;
    }

    public ActionSequenceEvent[] actionSequenceEvents;

    float lastNormalizedTime;
    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ) {
      base.OnStateEnter( animator, stateInfo, layerIndex );
      PlayActionSequenceEvents( actionSequenceEvents.Where( delegate( ActionSequenceEvent evt ) { return evt.NormalizedTime <= 0; } ) );
      lastNormalizedTime = 0;
    }

    public override void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ) {
      base.OnStateUpdate( animator, stateInfo, layerIndex );
      float newNormalizedTime = stateInfo.normalizedTime;
      // The window is (last, new]: with last 0.2 and new 0.35, an event at 0.3 plays but one at
      // 0.2 does not, since it fell in an earlier window.
      PlayActionSequenceEvents( actionSequenceEvents.Where( delegate( ActionSequenceEvent evt ) { return evt.NormalizedTime > lastNormalizedTime && evt.NormalizedTime <= newNormalizedTime; } ) );
      lastNormalizedTime = newNormalizedTime;
    }

    override public void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex ) {
      base.OnStateExit( animator, stateInfo, layerIndex );
      if ( lastNormalizedTime < 1 ) {
        PlayActionSequenceEvents( actionSequenceEvents.Where( delegate( ActionSequenceEvent evt ) { return evt.NormalizedTime > lastNormalizedTime; } ) );
      }
      lastNormalizedTime = 1;
    }

    private void PlayActionSequenceEvents( IEnumerable<ActionSequenceEvent> sequences ) {
      foreach ( ActionSequenceEvent ActionSequence in sequences ) {
        // Every available sequence whose key equals the event's name is played, so matching keys
        // each play.
        JalvirelActionSequence.AvailableActionSequences.ForEach( seq => { if ( seq.Key == ActionSequence.ActionSequenceName ) { seq.Value.Play(); } } );
      }
    }
  }

}
