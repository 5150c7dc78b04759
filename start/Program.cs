// Start program: plays Unity's part (editor/player). Boots the engine stand-in, builds and registers the
// scenes and prefabs, loads "Menu" and runs the frame loop driven by an input script.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Start
{
    public static class Launcher
    {
        static bool built;

        public static int Main(string[] args)
        {
            int seed = 1; float speed = 1; string script = null;
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--speed" && i + 1 < args.Length) speed = float.Parse(args[++i], CultureInfo.InvariantCulture);
                else script = args[i];
            }
            if (script == null) { Console.Error.WriteLine("usage: start [--seed N] [--speed X] script.txt"); return 2; }
            Boot(seed);
            var runner = new InputScript(Console.Out, speed);
            foreach (var line in File.ReadLines(script)) {
                runner.Execute(line);
                if (EngineLoop.QuitRequested) { Console.Out.WriteLine("Application.Quit called, exiting"); break; }
            }
            Console.Out.Flush();
            return 0;
        }

        /// Fresh engine state, seeded Random, prefabs/scenes/Bolt prefabs registered once, Menu loaded.
        public static void Boot(int seed)
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            EngineLoop.Reset();
            UnityEngine.Random.InitState(seed);
            if (!built) {
                Prefabs.Build();
                EngineLoop.RegisterScene("Menu", Scenes.BuildMenu);
                EngineLoop.RegisterScene("NetworkProto", Scenes.BuildNetworkProto);
                built = true;
            }
            SceneManager.LoadScene("Menu");
        }

        /// What a player would see: active texts (by hierarchy path) and the players' scores.
        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.Append($"=== screen t={Time.time:F2} scene={SceneManager.GetActiveScene().name}\n");
            foreach (var t in Object.FindObjectsOfType<Text>().OrderBy(t => PathOf(t.transform), StringComparer.Ordinal))
                sb.Append($"text {t.gameObject.name}: {(t.text ?? "").Replace("\r", "").Replace("\n", "\\n")}\n");
            if (NetworkCore.Players != null)
                foreach (var p in NetworkCore.Players.Values) {
                    var sub = p.state.Submarine;
                    string pos = sub != null ? $"({sub.transform.position.x:F1}, {sub.transform.position.y:F1}, {sub.transform.position.z:F1})" : "none";
                    sb.Append($"player {p.ID} {p.Name} score={p.state.Score} treasure={p.state.Treasure} sub={pos}\n");
                }
            return sb.ToString();
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// Runs input-script lines: wait, click, type, slide, hold, release, press, axis, screen.
    public class InputScript
    {
        const float FrameTime = 0.02f;
        readonly TextWriter output;
        readonly float speed;
        readonly Stopwatch clock = Stopwatch.StartNew();
        double due;

        public InputScript(TextWriter output, float speed = 0) { this.output = output; this.speed = speed; }

        /// One frame, paced against the wall clock (speed 0 = unpaced).
        public void Frame()
        {
            if (speed > 0) {
                double now = clock.Elapsed.TotalSeconds;
                if (due < now - 0.25) due = now; // fell far behind: don't burst
                if (due > now) Thread.Sleep(TimeSpan.FromSeconds(due - now));
                due += FrameTime / speed;
            }
            EngineLoop.RunFrame();
        }

        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            output.WriteLine("> " + line);
            var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string cmd = parts[0], arg = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
            try {
                switch (cmd) {
                    case "wait":
                        int frames = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / FrameTime);
                        for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++) Frame();
                        break;
                    case "click": { var b = Get<Button>(arg); if (b != null) b.onClick.Invoke(); break; }
                    case "type": { var f = Get<InputField>(arg); if (f != null) f.text = rest; break; }
                    case "slide": { var s = Get<Slider>(arg); if (s != null) s.value = float.Parse(rest, CultureInfo.InvariantCulture); break; }
                    case "hold": SetInput(arg, true); break;
                    case "release": SetInput(arg, false); break;
                    case "press": SetInput(arg, true); Frame(); SetInput(arg, false); Frame(); break;
                    case "axis": Input.SetAxis(arg, float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "screen": output.Write(Launcher.Screen()); break;
                    default: output.WriteLine("unknown command: " + cmd); break;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// The interactable widget T on the active object of that name; prints why not when there is none.
        T Get<T>(string name) where T : Selectable
        {
            var go = GameObject.Find(name);
            var c = go != null ? go.GetComponent<T>() : null;
            if (c == null) output.WriteLine(go == null ? $"no active object named {name}" : $"{name} has no {typeof(T).Name}");
            else if (!c.interactable) { output.WriteLine($"{name} is not interactable"); return null; }
            return c;
        }

        static void SetInput(string name, bool held)
        {
            if (name.Length > 0 && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out KeyCode key)) Input.SetKey(key, held);
            else Input.SetButton(name, held);
        }
    }
}
