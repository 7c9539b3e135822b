/*
 * Switches the scene between a desktop first-person setup and VR rigs. It activates and
 * deactivates the assigned GameObjects, enables the matching UI input modules, and sets controller
 * and avatar flags on the optional boot and avatar components. platformMode records the most
 * recent switch.
 */
using UnityEngine;
using MS_Client;
using UnityEngine.EventSystems;
using Jalvirel.VR;

public class PlatformSwitcher : MonoBehaviour {
    public enum PlatformMode
    {
        NonVR,
        Rift,
        Vive,
        VR
    }
    public PlatformMode platformMode;

    public GameObject FPC;
    public GameObject RIFT;
    public GameObject VIVE;

    public MSBootstrap boot;
    public MSOVRAvatarLocal avatar;
    public GameObject coreVR;

    public GameObject PlatformChooser;
    public GameObject NonVRMenu;

    public StandaloneInputModule standalone;
    public JalvirelVirtualButtonInputModule VRModule;
    public JalvirelVRControllerInputModule ControllerModule;

    public TourDispatcher tour;
    public GameObject nonVRButton;
    public GameObject VRButton;
    /// <summary>
    /// Desktop mode turns the standard input module on and both VR input modules off, shows the
    /// non-VR menu, hides the platform chooser, and leaves only FPC active among the rigs. tour,
    /// boot and avatar may be left unassigned; the other references must be set or this throws.
    /// </summary>
    public void SwitchToFPC()
    {
        if(tour != null)
        {
            // Points the tour's first load-scene button at the desktop button; SwitchToVR points
            // it at the VR button instead.
            tour.toggleableLoadSceneButtons[0].buttonGO = nonVRButton;
        }
        standalone.enabled = true;
        VRModule.enabled = false;
        ControllerModule.enabled = false;
        NonVRMenu.SetActive(true);
        PlatformChooser.SetActive(false);
        FPC.SetActive(true);
        RIFT.SetActive(false);
        VIVE.SetActive(false);
        if(boot != null)
            boot.useVRControllers = false;
        if(avatar != null)
            avatar.forceOVRAvatar = false;
        platformMode = PlatformMode.NonVR;
    }

    /// <summary>
    /// Activates the RIFT rig and coreVR but leaves input modules and menus unchanged. This is the
    /// only mode that sets forceOVRAvatar to true.
    /// </summary>
    public void SwitchToRift()
    {
        FPC.SetActive(false);
        RIFT.SetActive(true);
        VIVE.SetActive(false);
        if(boot != null)
          boot.useVRControllers = true;
        if(avatar != null)
            avatar.forceOVRAvatar = true;
        coreVR.SetActive(true);
        platformMode = PlatformMode.Rift;
    }

    public void SwitchToVive()
    {
        FPC.SetActive(false);
        RIFT.SetActive(false);
        VIVE.SetActive(true);
        if(boot != null)
          boot.useVRControllers = true;
        if(avatar != null)
            avatar.forceOVRAvatar = false;
        coreVR.SetActive(true);
        platformMode = PlatformMode.Vive;
    }

    /// <summary>
    /// Generic VR mode turns on both VR input modules, shows the platform chooser and hides FPC,
    /// while RIFT and VIVE keep their current state.
    /// </summary>
    public void SwitchToVR()
    {
        if(tour != null)
        {
            tour.toggleableLoadSceneButtons[0].buttonGO = VRButton;
        }
        standalone.enabled = false;
        VRModule.enabled = true;
        ControllerModule.enabled = true;
        NonVRMenu.SetActive(false);
        PlatformChooser.SetActive(true);
        FPC.SetActive(false);
        if(boot != null)
          boot.useVRControllers = true;
        if(avatar != null)
            avatar.forceOVRAvatar = false;
        coreVR.SetActive(true);
        platformMode = PlatformMode.VR;
    }
}
