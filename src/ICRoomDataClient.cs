/// <summary>
/// Connects the scene's configuration saver widget and multiplayer widget to the RoomData
/// singleton. Start looks up RoomData and subscribes to its save-name and autoload callbacks. It
/// then finds the saver and wires the saver's save, load, delete, reset and autoload events to
/// handlers that forward to rd; the multiplayer widget is only found and flagged online. Data from
/// RoomData reaches the saver through SaveListUpdated and AutoloadReceived, and user actions go
/// back through the OnUser handlers. Every handler and public method that uses rd needs Start to
/// have found the RoomData instance first.
/// </summary>
public class ICRoomDataClient : UnityEngine.MonoBehaviour
{
    MS_Interfaces.RoomData rd;
    Jalvirel.Widgets.JalvirelConfigurationSaverWidget saver;
    Jalvirel.VR.Tools.JalvirelMultiplayerWidget multiplayerWidget;

    void Start()
    {
        // Both Scene arguments are default values, and the method body never reads its parameters.
        RegisterWithSaverAndRoomData(new UnityEngine.SceneManagement.Scene(), new UnityEngine.SceneManagement.Scene());
        RegisterWithMultiplayerWidget();
    }

    void RegisterWithSaverAndRoomData(UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene)
    {
        //Room Data connection
        rd = MS_Interfaces.RoomData.Instance;
        // Without room data the saver handlers are not attached, since each of them dereferences
        // rd.
        if(rd!=null)
        {
            rd.RegisterForSaveNameUpdates(SaveListUpdated);
            rd.RegisterForAutoload(AutoloadReceived);
            //Find the saver widget for this scene load so we can register with it
        }
        else
        {
            UnityEngine.Debug.LogWarning("Network saver: Couldn't find Room Data Instance");
            return;
        }

        // The saver is searched for only once rd is set. If no saver is found, the method stops
        // here and saver stays null, which AutoloadReceived and SaveListUpdated check before use.
        saver = UnityEngine.Object.FindObjectOfType<Jalvirel.Widgets.JalvirelConfigurationSaverWidget>();
        if(saver==null)
        {
            UnityEngine.Debug.LogWarning("Network saver: Couldn't find saver widget in this scene");
            return;
        }

        UnityEngine.Debug.Log("Network saver: Found saver widget in this scene");

        saver.OnConfigurationWasSaved += OnUserSavedFile;
        saver.OnConfigurationWasLoaded += OnUserLoadedFile;
        saver.OnConfigurationToLoad += OnUserToLoadFile;
        saver.OnConfigurationWasDeleted += OnUserDeletedFile;
        saver.OnConfigurationResetData += OnUserResetFile;
        saver.OnConfigurationSetResetData += OnUserSetResetFile;
        saver.OnConfiguratioRemoveAutoLoad += RemoveAutoLoad;
        saver.IC_Online = true;
    }

    void RegisterWithMultiplayerWidget()
    {
        this.multiplayerWidget = UnityEngine.Object.FindObjectOfType<Jalvirel.VR.Tools.JalvirelMultiplayerWidget>();
        if (multiplayerWidget == null)
        {
            UnityEngine.Debug.LogWarning("Network multiplayerWidget: Couldn't find multiplayerWidget widget in this scene");
            return;
        }

        multiplayerWidget.IC_Online = true;
    }


    void AutoloadReceived(string savename, string data)
    {
        UnityEngine.Debug.LogWarning("Received autoload data for named save: " + savename);
        // Ignored when no saver was found at Start.
        if (saver == null)
            return;
        saver.Load(savename, data);
    }

    void SaveListUpdated(System.Collections.Generic.List <string> filenames)
    {
        if (saver == null)
            return;
        // A null list means the callback carried no names, so the names are fetched from rd. A
        // list that is passed in is used as given.
        if (filenames == null)
        {
            UnityEngine.Debug.Log("GetSaveNames() - saver request");
            filenames = rd.GetSaveNames();
        }    
        else
            UnityEngine.Debug.Log("SaveListUpdated - delgate()");

        // Removes the fixed name that OnUserLoadedFile broadcasts under, so that name is left out
        // of the list handed to the saver.
        filenames?.RemoveAll(s => s == "Temp~~~Configuration");
        UnityEngine.Debug.LogWarning(filenames == null ? "Save list update and get save names are both null" : "Save list update count: " + filenames.Count);
        if (filenames == null)
            return;
        
        saver.OnlineSavedConfigurations = filenames;
        saver.SetupLoadButtons();
    }

    /// <summary>
    /// This is the callback that OnUserResetFile hands to rd.RequestResetData. It logs only when
    /// both values are present, but it forwards them to the saver in every case, including nulls.
    /// </summary>
    void ResetDataRequestReceiver(string filename, string data)
    {
        if (filename != null && data != null)
        {
            UnityEngine.Debug.LogWarning("Received data load for " + this.name + " with data length: " + data.Length);
        }

        saver.LoadResetFile(filename, data);
    }

    //Call this to update room reset data from elsewhere, as might be done if this update occurred in an integration with another system of components
    public void UpdateRoomResetData(string data)
    {
        rd.UpdateRoomResetData(data);
    }

    void OnUserLoadedFile(string filename, string data)
    {
        UnityEngine.Debug.Log("Local user loaded file " + filename + ". Save it to the backend so it autoloads for the remote users.");
        // The data goes out under the fixed temporary name rather than filename. SaveListUpdated
        // filters that name back out of the save list.
        rd.BroadcastAutoLoadToRoom("Temp~~~Configuration", data);
    }

    void OnUserToLoadFile(string filename)
    {
        UnityEngine.Debug.Log("Loading file " + filename + " from the Backend.");
        // Sends the real file name with null data, unlike OnUserLoadedFile, which sends data under
        // the temporary name.
        rd.BroadcastAutoLoadToRoom(filename, null);
    }

    void OnUserSavedFile(string filename, string data)
    {
        UnityEngine.Debug.Log("Saving file " + filename + " to be stored on the Backend.");
        rd.SaveRoomData(filename, data, false);
    }

    void OnUserDeletedFile(string filename)
    {
        
        rd.DeleteRoomData(filename);
    }

    void OnUserResetFile()
    {
        // The reply is delivered to ResetDataRequestReceiver.
        rd.RequestResetData(ResetDataRequestReceiver);
    }

    void OnUserSetResetFile(string data)
    {
        rd.UpdateRoomResetData(data);
    }

    public void DeleteResetData()
    {
        rd.DeleteResetData();
    }

    public void RemoveAutoLoad()
    {
        rd.RemoveAutoLoad();
    }
}
