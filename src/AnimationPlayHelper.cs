/*
 * Plays an Animation's default or named clip, stopping all others first.
 */
using UnityEngine;

public class AnimationPlayHelper : MonoBehaviour {

	public Animation animation;

	public void Play()
	{
		animation.Play(PlayMode.StopAll);
	}

	public void Play(string clip)
	{
		animation.Play(clip, PlayMode.StopAll);
	}
}
