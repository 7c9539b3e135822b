/*
 * Plays non-positional audio clips, each on its own new GameObject, and tracks them in a shared
 * list so callers can query, pause, resume or stop every source that uses a given clip. Each
 * playback starts two coroutine Tasks. A monitor waits for the source to finish, then runs the
 * callback and cleans up. A fade Task ramps the volume. The fade for each source is recorded in
 * fadeTasks so that a later fade can stop an earlier one first. Stopping always goes through a
 * fade-out, which stops and destroys the AudioSource. The monitor then sees the missing source,
 * skips the callback and destroys the GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Jalvirel
{
  public static class JalvirelAudioManager
  {
    public static List<AudioSource> currentlyPlayingAudio = new List<AudioSource>();
    private static Dictionary<AudioSource, Task> fadeTasks = new Dictionary<AudioSource, Task>();

    public static AudioSource PlayAudio2D(AudioClip clip, float volume = 1f, float fadeInTime = 0f,
      bool loop = false, GenericCallbackHolder OnAudioFinished = null)
    {
      if (clip == null)
      {
        JalvirelDebug.LogError("Attempting to play audio but no clip was passed.");
        return null;
      }

      var audioObject = new GameObject(clip.name);
      if (JalvirelTaskManager.Instance != null)
        audioObject.transform.parent = JalvirelTaskManager.Instance.transform;

      var source = audioObject.AddComponent<AudioSource>();
      source.spatialBlend = 0f;
      source.clip = clip;
      // The source starts silent and the fade Task below raises it to the requested volume; with
      // fadeInTime 0 it jumps there on the Task's first step.
      source.volume = 0f;
      source.loop = loop;
      source.Play();

      new Task(monitorPlayingAudio(source, audioObject, OnAudioFinished));

      if (fadeTasks.ContainsKey(source))
        fadeTasks[source].Stop();

      fadeTasks[source] = new Task(fadeAudio(source, true, volume, fadeInTime));

      currentlyPlayingAudio.Add(source);
      return source;
    }

    private static IEnumerator monitorPlayingAudio(AudioSource source, GameObject sourceGO,
      GenericCallbackHolder OnAudioFinished)
    {
      // A paused source has isPlaying false but time above zero, so pausing keeps the monitor
      // waiting; the loop also ends once a fade-out has destroyed the source.
      while (source != null && (source.isPlaying || source.time > 0f))
        yield return null;

      // The callback fires only when the clip ended while the source still exists, so a stop
      // through fadeAudio never triggers it.
      if (source != null && OnAudioFinished != null)
        OnAudioFinished.DoCallback();

      currentlyPlayingAudio.Remove(source);
      Object.Destroy(sourceGO);
    }

    public static bool IsPlaying(AudioClip clip)
    {
      return currentlyPlayingAudio.Any(source => source.clip == clip);
    }

    public static bool IsPausedOrStopped(AudioClip clip)
    {
      // True if at least one tracked source for the clip is not playing; false when no source uses
      // the clip.
      return currentlyPlayingAudio.Where(source => source.clip == clip)
        .Any(source => !source.isPlaying);
    }

    public static void TogglePlayPause(AudioClip clip, JalvirelAction.ToggleType toggleType)
    {
      var shouldPause = false;

      // SetOff always pauses; Toggle pauses only when every matching source is playing, and
      // otherwise resumes them all.
      if (toggleType == JalvirelAction.ToggleType.SetOff ||
          (toggleType == JalvirelAction.ToggleType.Toggle && !IsPausedOrStopped(clip)))
      {
        // Play/pause toggles will need to decide whether to play or to pause
        shouldPause = true;
      }

      var audioSources = currentlyPlayingAudio.Where(source => source.clip == clip);

      if (shouldPause)
        audioSources.ForEach(source => source.Pause());
      else
        audioSources.ForEach(source => source.UnPause());
    }

    // Returns true if any audio was stopped
    public static bool StopAll(AudioClip clip, float fadeOutTime = 0f)
    {
      // The matches are copied into a new list because the loop removes entries from
      // currentlyPlayingAudio.
      var audioSourcesToStop = new List<AudioSource>(currentlyPlayingAudio.Where(source => source.clip == clip));

      foreach (var source in audioSourcesToStop)
      {
        if (fadeTasks.ContainsKey(source))
          fadeTasks[source].Stop();

        fadeTasks[source] = new Task(fadeAudio(source, false, 0f, fadeOutTime));
        // The source leaves the list at once, even though its fade-out is still running, so
        // IsPlaying returns false during the fade.
        currentlyPlayingAudio.Remove(source);
      }

      return audioSourcesToStop.Count > 0;
    }

    // Returns true if there was audio to stop
    public static bool StopAll(float fadeOutTime = 0f)
    {
      var wasPlaying = currentlyPlayingAudio.Count > 0;

      foreach (var source in currentlyPlayingAudio)
      {
        if (fadeTasks.ContainsKey(source))
          fadeTasks[source].Stop();

        fadeTasks[source] = new Task(fadeAudio(source, false, 0f, fadeOutTime));
      }

      // Clearing after the loop, not during it, avoids changing the list while iterating it.
      currentlyPlayingAudio.Clear();
      return wasPlaying;
    }

    private static IEnumerator fadeAudio(AudioSource source, bool fadeIn, float toVolume, float fadeTime)
    {
      if (fadeTime > 0f)
      {
        var startVolume = source.volume;
        var startTime = Time.time;

        // The fraction is recomputed from elapsed time each frame. For example, with fadeTime 2
        // and a start volume of 0 rising to 1, the volume is 0.5 after one second. The loop exits
        // before amount reaches 1, so the final volume is set below.
        for (var amount = (Time.time - startTime) / fadeTime; amount < 1f;
          amount = (Time.time - startTime) / fadeTime)
        {
          source.volume = Mathf.Lerp(startVolume, toVolume, amount);
          yield return null;
        }
      }

      if (fadeIn)
      {
        source.volume = toVolume;
      }
      else
      {
        source.Stop();
        // Only the AudioSource component is destroyed here; monitorPlayingAudio then destroys its
        // GameObject.
        Object.Destroy(source);
      }

      fadeTasks.Remove(source);
    }
  }
}
