/// <summary>
/// Switches the scene's global skybox between two materials, with a private flag recording which
/// one is shown, so SwapSkybox alternates them while SkyboxBlue and SkyboxBlack pick one directly
/// and update the flag.
/// </summary>
public class SkyboxSwapper : UnityEngine.MonoBehaviour
{
    public UnityEngine.Material sunOff;
    public UnityEngine.Material sunOn;
    /// <summary>
    /// Starts true, so the first swap selects the sunOff skybox.
    /// </summary>
    private bool SunOn = true;

    public void SwapSkybox()
    {
        if (!SunOn)
        {
            UnityEngine.RenderSettings.skybox = sunOn;
            SunOn = true;
        }
        else
        {
            UnityEngine.RenderSettings.skybox = sunOff;
            SunOn = false;
        }

    }

    public void SkyboxBlue()
    {
        UnityEngine.RenderSettings.skybox = sunOn;
        // Updating the flag keeps the next SwapSkybox call in step, so it goes to sunOff.
        SunOn = true;
    }

    public void SkyboxBlack()
    {
        UnityEngine.RenderSettings.skybox = sunOff;
        SunOn = false;
    }
}
