// Stand-in for Oculus Utilities' OVRInput: controller buttons, touches and axes, read from state that a host or test sets.
// Stand-in additions: SetButton, SetTouch, SetAxis1D, SetAxis2D (state per controller; held until changed) and ResetState.
// Get with a named controller reads that controller; Get with Controller.Active (the default) combines all controllers:
// a button or touch is on if any controller has it, an axis gives the value of largest magnitude.
using System.Collections.Generic;
using UnityEngine;

public static class OVRInput
{
    public enum Button { None, One, Two, Start, PrimaryIndexTrigger, PrimaryHandTrigger, PrimaryThumbstick, DpadUp, DpadDown, DpadLeft, DpadRight }

    public enum Touch { None, One, Two, PrimaryIndexTrigger, PrimaryThumbRest, PrimaryThumbstick }

    public enum Axis1D { None, PrimaryIndexTrigger, PrimaryHandTrigger }

    public enum RawAxis2D { LThumbstick, RThumbstick }

    public enum Controller { LTouch, RTouch, Remote, Active }

    private static readonly Dictionary<(Controller, Button), bool> buttons = new Dictionary<(Controller, Button), bool>();
    private static readonly Dictionary<(Controller, Touch), bool> touches = new Dictionary<(Controller, Touch), bool>();
    private static readonly Dictionary<(Controller, Axis1D), float> axes1D = new Dictionary<(Controller, Axis1D), float>();
    private static readonly Dictionary<(Controller, RawAxis2D), Vector2> axes2D = new Dictionary<(Controller, RawAxis2D), Vector2>();

    public static bool Get(Button button, Controller controller = Controller.Active)
    {
        if (button == Button.None)
            return false;
        foreach (var entry in buttons)
            if (entry.Key.Item2 == button && entry.Value && Matches(entry.Key.Item1, controller))
                return true;
        return false;
    }

    public static bool Get(Touch touch, Controller controller = Controller.Active)
    {
        if (touch == Touch.None)
            return false;
        foreach (var entry in touches)
            if (entry.Key.Item2 == touch && entry.Value && Matches(entry.Key.Item1, controller))
                return true;
        return false;
    }

    public static float Get(Axis1D axis, Controller controller = Controller.Active)
    {
        float best = 0f;
        if (axis == Axis1D.None)
            return best;
        foreach (var entry in axes1D)
            if (entry.Key.Item2 == axis && Matches(entry.Key.Item1, controller) && Mathf.Abs(entry.Value) > Mathf.Abs(best))
                best = entry.Value;
        return best;
    }

    public static Vector2 Get(RawAxis2D axis, Controller controller = Controller.Active)
    {
        Vector2 best = Vector2.zero;
        foreach (var entry in axes2D)
            if (entry.Key.Item2 == axis && Matches(entry.Key.Item1, controller) && entry.Value.sqrMagnitude > best.sqrMagnitude)
                best = entry.Value;
        return best;
    }

    public static void SetButton(Button button, Controller controller, bool held) { buttons[(controller, button)] = held; }

    public static void SetTouch(Touch touch, Controller controller, bool touched) { touches[(controller, touch)] = touched; }

    public static void SetAxis1D(Axis1D axis, Controller controller, float value) { axes1D[(controller, axis)] = value; }

    public static void SetAxis2D(RawAxis2D axis, Controller controller, Vector2 value) { axes2D[(controller, axis)] = value; }

    public static void ResetState()
    {
        buttons.Clear();
        touches.Clear();
        axes1D.Clear();
        axes2D.Clear();
    }

    private static bool Matches(Controller stored, Controller asked)
    {
        return asked == Controller.Active || stored == asked;
    }
}
