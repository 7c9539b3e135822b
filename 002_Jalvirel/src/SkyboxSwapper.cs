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

    /// <summary>
    /// Setting the skybox directly leaves SunOn unchanged, so the next swap may not toggle visibly.
    /// </summary>
    public void SkyboxBlue()
    {
        UnityEngine.RenderSettings.skybox = sunOn;
    }

    public void SkyboxBlack()
    {
        UnityEngine.RenderSettings.skybox = sunOff;
    }
}
