// The example host: does Unity's part for the program. It sets the data folder, registers the scenes
// (built in code, see Scenes.cs), loads the bootstrap scene and runs frames at a fixed game-time step,
// reading one device-input command per typed line on standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        static bool quitRequested;  // Application.Quit was called (by the program or the quit command): the player ends

        public static int Main(string[] args)
        {
            // A first command-line argument wins. Otherwise the value comes from the assembly's
            // "DataPath" metadata entry, and First throws if the assembly carries no such entry.
            EngineHost.DataPath = args.Length > 0 ? args[0] : typeof(Program).Assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DataPath").Value;
            SceneParts.MaterialsDatabase();
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Bootstrap);

            // Console.ReadLine blocks, so typed lines are read on their own thread and handed over
            // through the queue. As a background thread it does not keep the process alive after
            // Main returns, and it stops once standard input ends and ReadLine returns null.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
            }) { IsBackground = true }.Start();

            Application.quitting += () => quitRequested = true;
            // FrameDelta is in seconds and the cast truncates, so a delta of 0.0166 seconds gives
            // a 16 ms sleep.
            int frameMs = (int)(EngineHost.FrameDelta * 1000);
            while (!quitRequested)
            {
                // Every queued command is applied before the next frame is stepped. The quit check
                // stops draining as soon as a command or the program has requested quit.
                while (!quitRequested && commands.TryDequeue(out string line))
                {
                    if (!Apply(line.Trim())) return 0;
                }
                // Prevents one more frame from running after a quit requested while commands were
                // being drained.
                if (quitRequested) break;
                EngineHost.Step();
                // The sleep does not subtract the time Step took, so wall-clock pacing runs slower
                // than the game-time step.
                Thread.Sleep(frameMs);
            }
            return 0;
        }

        /// <summary>Applies one input command; false means quit.</summary>
        public static bool Apply(string line)
        {
            // Runs of spaces collapse, so "key  Space   up" gives three words, and a blank line
            // gives none and is ignored.
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return true;
            try
            {
                // The command word is case-insensitive, and enum names below are parsed ignoring
                // case, but the "up" test in Held is case-sensitive.
                switch (w[0].ToLowerInvariant())
                {
                    case "quit":
                        Application.Quit();
                        return false;
                    case "frames":
                        EngineHost.Step(int.Parse(w[1]));
                        break;
                    case "key":
                        EngineHost.SetKey(Enum.Parse<KeyCode>(w[1], true), Held(w, 2));
                        break;
                    // The key is held for exactly one stepped frame and released on the next, so
                    // press always advances two frames.
                    case "press":
                        EngineHost.SetKey(Enum.Parse<KeyCode>(w[1], true), true);
                        EngineHost.Step();
                        EngineHost.SetKey(Enum.Parse<KeyCode>(w[1], true), false);
                        EngineHost.Step();
                        break;
                    case "mouse":
                        EngineHost.SetMousePosition(new Vector3(F(w[1]), F(w[2]), 0));
                        break;
                    case "mousebutton":
                        EngineHost.SetMouseButton(int.Parse(w[1]), Held(w, 2));
                        break;
                    case "click":
                        // With no button number given, button 0 is clicked.
                        int b = w.Length > 1 ? int.Parse(w[1]) : 0;
                        EngineHost.SetMouseButton(b, true);
                        EngineHost.Step();
                        EngineHost.SetMouseButton(b, false);
                        EngineHost.Step();
                        break;
                    case "scroll":
                        EngineHost.SetScroll(new Vector2(0, F(w[1])));
                        break;
                    case "axis":
                        EngineHost.SetAxis(w[1], F(w[2]));
                        break;
                    case "button":
                        EngineHost.SetButton(w[1], Held(w, 2));
                        break;
                    case "ovr": // Oculus controller button: ovr <Button> <LTouch|RTouch|Remote> [down|up]
                        OVRInput.SetButton(Enum.Parse<OVRInput.Button>(w[1], true), Enum.Parse<OVRInput.Controller>(w[2], true), Held(w, 3));
                        break;
                    case "ovraxis": // Oculus Touch trigger or grip: ovraxis <PrimaryIndexTrigger|PrimaryHandTrigger> <LTouch|RTouch> <0..1>
                        OVRInput.SetAxis1D(Enum.Parse<OVRInput.Axis1D>(w[1], true), Enum.Parse<OVRInput.Controller>(w[2], true), F(w[3]));
                        break;
                    case "vive": // SteamVR controller state: vive <1|2> [trigger <0..1>] [menu] [grip] [touchpad]; nothing = all released
                        var vs = new Valve.VR.VRControllerState_t();
                        // Word 1 is the controller index, so options start at word 2. Trigger
                        // consumes the following word as its value, hence the ++i.
                        for (int i = 2; i < w.Length; i++)
                            switch (w[i].ToLowerInvariant())
                            {
                                case "trigger": vs.rAxis1.x = F(w[++i]); break;
                                case "menu": vs.ulButtonPressed |= 1ul << 1; break;
                                case "grip": vs.ulButtonPressed |= 1ul << 2; break;
                                // Touchpad sets bit 32 in both the pressed and touched masks.
                                case "touchpad": vs.ulButtonPressed |= 1ul << 32; vs.ulButtonTouched |= 1ul << 32; break;
                                default: throw new ArgumentException("unknown vive input " + w[i]);
                            }
                        SteamVR_Controller.SetState(int.Parse(w[1]), vs);
                        break;
                    case "track": // a tracked device moves: track <object> <x> <y> <z> [<pitch> <yaw> <roll>]
                        // GameObject.Find yields null when no active object has that name. The
                        // null is turned into an ArgumentException so the catch below reports it.
                        var tracked = GameObject.Find(w[1]) ?? throw new ArgumentException("no object " + w[1]);
                        tracked.transform.position = new Vector3(F(w[2]), F(w[3]), F(w[4]));
                        // Rotation is set only when all three angles are present; with five to
                        // seven words the object's rotation is left unchanged.
                        if (w.Length > 7) tracked.transform.eulerAngles = new Vector3(F(w[5]), F(w[6]), F(w[7]));
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                // Parse failures, unknown enum names and missing words are reported and the loop
                // carries on. Any other exception is not caught here and propagates out of Apply.
                Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
            return true;
        }

        /// <summary>
        /// A missing word or any word other than exactly "up" counts as held, so both "down" and
        /// "UP" hold.
        /// </summary>
        static bool Held(string[] w, int i) => w.Length <= i || w[i] != "up";
        /// <summary>
        /// Invariant culture makes "0.5" parse with a dot whatever the machine's locale.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
