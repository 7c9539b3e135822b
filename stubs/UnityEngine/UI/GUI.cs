// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUILayoutOption): nothing is drawn. Native.Frame calls OnGUI once a
// frame with that frame's left-mouse event; GUILayout lays controls out top to bottom in the window below its title bar, and
// a control reacts when the left button goes down inside its rect (GUI y runs down from the top of the screen); the mouse wheel
// scrolls the scroll view under the mouse within what was laid out in it.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight }
        internal readonly Type type;
        internal readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        // This frame's mouse in GUI coordinates and its move since the last frame; the window being laid out and the one whose title bar is held.
        internal static Vector2 s_Mouse, s_MouseMove;
        internal static bool s_MouseDown;
        internal static Rect s_Window;
        internal static int s_WindowId, s_DraggedWindow = -1;

        internal static void BeginFrame()
        {
            GUILayout.BeginFrame();
            var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            s_MouseMove = mouse - s_Mouse;
            s_Mouse = mouse;
            s_MouseDown = Input.GetMouseButtonDown(0);
            if (s_MouseDown || !Input.GetMouseButton(0)) s_DraggedWindow = -1;
        }

        // position is in the window's coordinates: a press inside it takes hold of the window, which then follows the mouse until released.
        public static void DragWindow(Rect position)
        {
            if (s_MouseDown && new Rect(s_Window.x + position.x, s_Window.y + position.y, position.width, position.height).Contains(s_Mouse))
                s_DraggedWindow = s_WindowId;
            else if (s_DraggedWindow == s_WindowId) s_Window.position += s_MouseMove;
        }
    }

    public class GUILayout
    {
        const float kTitleBarHeight = 20f, kDefaultHeight = 20f, kScrollStep = 20f;

        // The layout cursor (left, next top, width of the area) and the visible part, in screen coordinates; s_Right is the window content's right edge.
        static float s_Left, s_Top, s_Width, s_Right;
        static Rect s_Clip;
        static readonly Stack<(float left, float top, float width, Rect clip, Rect view, Vector2 position, int index)> s_ScrollViews =
            new Stack<(float, float, float, Rect, Rect, Vector2, int)>();
        // Scroll views are told apart by their order in the frame; the wheel scrolls the innermost one under the mouse once its content
        // is laid out, and the view returns its new position the next frame.
        static int s_ViewCount;
        static bool s_WheelUsed;
        static readonly Dictionary<int, Vector2> s_Scrolled = new Dictionary<int, Vector2>();

        internal static void BeginFrame() => (s_ViewCount, s_WheelUsed) = (0, false);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight);

        // Runs the window's function below its title bar; the window grows to hold what it laid out (and moves if dragged).
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.s_WindowId = id;
            GUI.s_Window = screenRect;
            s_Left = s_Right = screenRect.x;
            s_Top = screenRect.y + kTitleBarHeight;
            s_Width = screenRect.width;
            s_Clip = new Rect(0, 0, Screen.width, Screen.height);
            s_ScrollViews.Clear();
            func(id);
            var result = GUI.s_Window;
            result.width = Mathf.Max(result.width, s_Right - screenRect.x);
            result.height = Mathf.Max(result.height, s_Top - screenRect.y);
            return result;
        }

        // The next control's rect: the area's width and the given height unless its options say otherwise.
        static Rect NextRect(float height, GUILayoutOption[] options)
        {
            float width = s_Width;
            foreach (var option in options)
            {
                float value = (float)option.value;
                switch (option.type)
                {
                    case GUILayoutOption.Type.fixedWidth: width = value; break;
                    case GUILayoutOption.Type.fixedHeight: height = value; break;
                    case GUILayoutOption.Type.minWidth: width = Mathf.Max(width, value); break;
                    case GUILayoutOption.Type.minHeight: height = Mathf.Max(height, value); break;
                }
            }
            var rect = new Rect(s_Left, s_Top, width, height);
            s_Top += height;
            if (s_ScrollViews.Count == 0) s_Right = Mathf.Max(s_Right, rect.xMax);
            return rect;
        }

        static bool PressedIn(Rect rect) => GUI.s_MouseDown && s_Clip.Contains(GUI.s_Mouse) && rect.Contains(GUI.s_Mouse);

        public static bool Button(string text, params GUILayoutOption[] options) => PressedIn(NextRect(kDefaultHeight, options));

        // The view takes its rect in the layout; what follows until EndScrollView is laid out inside it, shifted by the scroll position and clipped to it.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            var view = NextRect(kDefaultHeight, options);
            int index = s_ViewCount++;
            if (s_Scrolled.Remove(index, out var scrolled)) scrollPosition = scrolled;
            s_ScrollViews.Push((s_Left, s_Top, s_Width, s_Clip, view, scrollPosition, index));
            s_Left = view.x - scrollPosition.x;
            s_Top = view.y - scrollPosition.y;
            s_Width = view.width;
            s_Clip = Rect.MinMaxRect(Mathf.Max(view.xMin, s_Clip.xMin), Mathf.Max(view.yMin, s_Clip.yMin), Mathf.Min(view.xMax, s_Clip.xMax), Mathf.Min(view.yMax, s_Clip.yMax));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            var (left, top, width, clip, view, position, index) = s_ScrollViews.Pop();
            float wheel = Input.mouseScrollDelta.y;   // up (away from the user) is positive: the content moves down
            if (wheel != 0 && !s_WheelUsed && clip.Contains(GUI.s_Mouse) && view.Contains(GUI.s_Mouse))
            {
                float contentHeight = s_Top - (view.y - position.y);
                position.y = Mathf.Clamp(position.y - wheel * kScrollStep, 0, Mathf.Max(0, contentHeight - view.height));
                s_Scrolled[index] = position;
                s_WheelUsed = true;
            }
            (s_Left, s_Top, s_Width, s_Clip) = (left, top, width, clip);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => SelectionGrid(selected, texts.Length, xCount, options);
        public static int SelectionGrid(int selected, Texture[] images, int xCount, params GUILayoutOption[] options) => SelectionGrid(selected, images.Length, xCount, options);

        // The grid's rect is split evenly into xCount columns and its rows; a press picks the cell under the mouse.
        static int SelectionGrid(int selected, int count, int xCount, GUILayoutOption[] options)
        {
            int rows = (count + xCount - 1) / xCount;
            var grid = NextRect(rows * kDefaultHeight, options);
            if (!PressedIn(grid)) return selected;
            int cell = (int)((GUI.s_Mouse.y - grid.y) / (grid.height / rows)) * xCount + (int)((GUI.s_Mouse.x - grid.x) / (grid.width / xCount));
            return cell < count ? cell : selected;
        }
    }
}
