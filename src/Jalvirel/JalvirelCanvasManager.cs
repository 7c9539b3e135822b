using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvirel
{
  // State-tracking for temporarily open screen-space windows (appear as a 3D object and will return to their object when closed)
  internal class JalvirelCanvasManager
  {
    /// <summary>
    /// Maps each open temporary window to the task that watches it for auto-close.
    /// </summary>
    private static Dictionary<JalvirelPopupOptions, Task> openTemporaryWindows =
      new Dictionary<JalvirelPopupOptions, Task>();

    public static void OnNewTemporaryWindowOpened(JalvirelPopupOptions canvasOptions)
    {
      // A new modal window closes every other open modal window; non-modal windows stay open.
      if (canvasOptions.isModal)
      {
        // Modal windows shall disable any currently opened modal windows
        var allOpenWindows = new List<JalvirelPopupOptions>(openTemporaryWindows.Select(p => p.Key).Where(p => p.isModal));
        foreach (var window in allOpenWindows)
          window.canvas.Toggle(false);
      }

      // Add the new window to the dictionary
      if (!openTemporaryWindows.ContainsKey(canvasOptions))
        openTemporaryWindows.Add(canvasOptions, new Task(monitorWindow(canvasOptions)));
    }

    public static void OnWindowClosed(JalvirelPopupOptions canvasOptions)
    {
      // Remove the window from the list if it's there
      if (openTemporaryWindows.ContainsKey(canvasOptions))
      {
        // The monitor is stopped before removal so it cannot close the window later.
        openTemporaryWindows[canvasOptions].Stop();
        openTemporaryWindows.Remove(canvasOptions);
      }
    }

    /// <summary>
    /// Polls every 0.1s and closes the window once the player moves past HideOnMoveDistance from
    /// where it opened, or HideAfterTimeSeconds pass. A value of 0 or less turns that check off,
    /// and with both off the window stays open until closed elsewhere.
    /// </summary>
    private static IEnumerator monitorWindow(JalvirelPopupOptions canvasOptions)
    {
      // Monitor this window for various conditions and close as pre-programmed
      var playerStartPos = JalvirelPlayerManager.MainCamera.transform.position;
      var startTime = Time.time;

      while (true)
      {
        // Note: Pessimistic code checks if closedByDistance is even checkable
        var hasMoved = canvasOptions.HideOnMoveDistance > 0f &&
                       Vector3.Distance(playerStartPos, JalvirelPlayerManager.MainCamera.transform.position) >
                       canvasOptions.HideOnMoveDistance;

        var timeIsUp = canvasOptions.HideAfterTimeSeconds > 0f &&
                       Time.time - startTime > canvasOptions.HideAfterTimeSeconds;

        if (hasMoved || timeIsUp)
        {
          canvasOptions.canvas.Toggle(false);
          break;
        }

        yield return new WaitForSeconds(0.1f);
      }

      // Remove our window from the static list to show it's closed
      openTemporaryWindows.Remove(canvasOptions);
    }
  }
}
