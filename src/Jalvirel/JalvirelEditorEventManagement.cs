using UnityEngine;

// Static class for catching/handling Unity editor events - received on project load
namespace Jalvirel
{
  public static class JalvirelEditorEventManagement
  {
    static JalvirelEditorEventManagement()
    {
    }

    /// <summary>
    /// Runs only in edit mode, keeping unique IDs and the raycaster in step after hierarchy edits.
    /// </summary>
    static void HierarchyChanged()
    {
      if (Application.isPlaying == false)
      {
        JalvirelSerializationManager.CheckUniqueIdsOnAllObjectsInScene();
        JalvirelPlayerManager.CheckForRaycaster();
      }
    }
  }
}
