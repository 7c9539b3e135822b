/*
 * Holds the settings that constrain dragging of creator objects (local axis use, grid snapping and
 * per-axis freezing for position and for rotation, and limiting position to a raycast) and keeps
 * them in step with a menu of toggles and sliders. Start pushes every field into its control
 * through Bind. Each toggle handler copies one control's state back into its field. The two grid
 * size handlers round the slider value, store it and rebind so the labels show the rounded number.
 */
using System;
using Jalvirel;
using Jalvirel.VR.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Jalvirel.VR
{
/// <summary>
/// Transform drag manager for the Creator Objects
/// </summary>
public class JalvirelCreatorDragManager : MonoBehaviour
{
    /// <summary>
    /// Shared by position and rotation; the per-kind UseLocalGrid flags below are separate
    /// settings.
    /// </summary>
    public bool LimitUseLocalAxis = false;

    /// <summary>
    /// Position snapping is off by default, with a step of 0.1 once enabled.
    /// </summary>
    public bool LimitPositionToGrid = false;
    public float LimitPositionGridSize = 0.1f;
    public bool LimitPositionUseLocalGrid = false;
    public bool LimitPositionFreezeX = false;
    public bool LimitPositionFreezeY = false;
    public bool LimitPositionFreezeZ = false;

    /// <summary>
    /// Unlike position, rotation defaults to snapping on the local grid, with a step of 1.
    /// </summary>
    public bool LimitRotationToGrid = false;
    public float LimitRotationGridSize = 1f;
    public bool LimitRotationUseLocalGrid = true;
    public bool LimitRotationFreezeX = false;
    public bool LimitRotationFreezeY = false;
    public bool LimitRotationFreezeZ = false;

    public bool LimitPositionToRaycast = false;

    public RectTransform DragManagerMenuPanel;

    /// <summary>
    /// Each control mirrors the field of the same name; Bind writes fields to controls and the
    /// Toggle handlers read them back.
    /// </summary>
    public Toggle LimitUseLocalAxisToggle;
    public Toggle LimitPositionToGridToggle;
    public Slider LimitPositionGridSizeSlider;
    public Toggle LimitPositionUseLocalGridToggle;
    public Text LimitPositionGridSizeValue;
    public Toggle LimitPositionFreezeXToggle;
    public Toggle LimitPositionFreezeYToggle;
    public Toggle LimitPositionFreezeZToggle;

    public Toggle LimitRotationToGridToggle;
    public Slider LimitRotationGridSizeSlider;
    public Toggle LimitRotationUseLocalGridToggle;
    public Text LimitRotationGridSizeValue;
    public Toggle LimitRotationFreezeXToggle;
    public Toggle LimitRotationFreezeYToggle;
    public Toggle LimitRotationFreezeZToggle;

    public Toggle LimitPositionToRaycastToggle;

    private Transform LeftController;
    private Transform RightController;
    // Use this for initialization

    void Start()
    {
        // Every control and label must be assigned, or Bind throws here and the menu never shows
        // the initial settings.
        Bind();
    }

    /// <summary>
    /// Bind the UI to settings
    /// </summary>
    void Bind()
    {
        // Runs on start and after each grid size change, so it overwrites all controls from the
        // fields, not just the one that changed.
        LimitUseLocalAxisToggle.isOn = LimitUseLocalAxis;

        LimitPositionToGridToggle.isOn = LimitPositionToGrid;
        LimitPositionGridSizeSlider.value = LimitPositionGridSize;
        LimitPositionUseLocalGridToggle.isOn = LimitPositionUseLocalGrid;
        // The label shows the stored field, so after rounding it reads, for example, 0.3 rather
        // than the raw slider value.
        LimitPositionGridSizeValue.text = LimitPositionGridSize.ToString();
        LimitPositionFreezeXToggle.isOn = LimitPositionFreezeX;
        LimitPositionFreezeYToggle.isOn = LimitPositionFreezeY;
        LimitPositionFreezeZToggle.isOn = LimitPositionFreezeZ;

        LimitRotationToGridToggle.isOn = LimitRotationToGrid;
        LimitRotationGridSizeSlider.value = LimitRotationGridSize;
        LimitRotationUseLocalGridToggle.isOn = LimitRotationUseLocalGrid;
        LimitRotationGridSizeValue.text = LimitRotationGridSize.ToString();
        LimitRotationFreezeXToggle.isOn = LimitRotationFreezeX;
        LimitRotationFreezeYToggle.isOn = LimitRotationFreezeY;
        LimitRotationFreezeZToggle.isOn = LimitRotationFreezeZ;

        LimitPositionToRaycastToggle.isOn = LimitPositionToRaycast;
    }

    /// <summary>
    /// Show the UI
    /// </summary>
    public void ShowDragSettingsUI()
    {
        DragManagerMenuPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hide the UI
    /// </summary>
    public void HideDragSettingsUI()
    {
        DragManagerMenuPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Position Grid Size Changed, show the value
    /// </summary>
    public void LimitPositionGridSizeChanged()
    {
        // Rounds to one decimal place, e.g. a slider value of 0.347 becomes 0.3.
        var roundedValue = (float)Math.Round(LimitPositionGridSizeSlider.value, 1);
        LimitPositionGridSize = roundedValue;
        // Writing the rounded value back snaps the slider handle to the stored step.
        LimitPositionGridSizeSlider.value = roundedValue;
        Bind();
    }

    /// <summary>
    /// Rotation Grid Size Changed
    /// </summary>
    public void LimitRotationGridSizeChanged()
    {
        // Rounds to a whole number, e.g. 12.6 becomes 13; an exact midpoint such as 12.5 rounds to
        // the even 12 under Math.Round's default.
        var roundedValue = (float)Math.Round(LimitRotationGridSizeSlider.value, 0);
        LimitRotationGridSize = roundedValue;
        LimitRotationGridSizeSlider.value = roundedValue;
        Bind();
    }

    #region Button Press Handlers

    /// <summary>
    /// Each handler reads its control's current isOn instead of flipping the field, so field and
    /// control cannot drift apart.
    /// </summary>
    public void ToggleLimitUseLocalAxis()
    {
        LimitUseLocalAxis = LimitUseLocalAxisToggle.isOn;
    }

    public void ToggleLimitPositionToGrid()
    {
        LimitPositionToGrid = LimitPositionToGridToggle.isOn;
    }

    public void ToggleLimitPositionUseLocalGrid()
    {
        LimitPositionUseLocalGrid = LimitPositionUseLocalGridToggle.isOn;
    }

    public void ToggleLimitPositionFreezeX()
    {
        LimitPositionFreezeX = LimitPositionFreezeXToggle.isOn;
    }

    public void ToggleLimitPositionFreezeY()
    {
        LimitPositionFreezeY = LimitPositionFreezeYToggle.isOn;
    }

    public void ToggleLimitPositionFreezeZ()
    {
        LimitPositionFreezeZ = LimitPositionFreezeZToggle.isOn;
    }

    public void ToggleLimitRotationToGrid()
    {
        LimitRotationToGrid = LimitRotationToGridToggle.isOn;
    }

    public void ToggleLimitRotationUseLocalGrid()
    {
        LimitRotationUseLocalGrid = LimitRotationUseLocalGridToggle.isOn;
    }

    public void ToggleLimitRotationFreezeX()
    {
        LimitRotationFreezeX = LimitRotationFreezeXToggle.isOn;
    }

    public void ToggleLimitRotationFreezeY()
    {
        LimitRotationFreezeY = LimitRotationFreezeYToggle.isOn;
    }

    public void ToggleLimitRotationFreezeZ()
    {
        LimitRotationFreezeZ = LimitRotationFreezeZToggle.isOn;
    }

    public void ToggleLimitPositionToRaycast()
    {
        LimitPositionToRaycast = LimitPositionToRaycastToggle.isOn;
    }

    #endregion
}
}
