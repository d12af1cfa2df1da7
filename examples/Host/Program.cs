// The start of the game. Unity can't run here, so this does the engine's part: it builds the scene
// that Unity would load, runs frames in real time and hands the player's input lines to the scene.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MyBlocks.Chat.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// The pause after each frame; the delta passed to the engine is measured, not taken from
        /// this.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        /// <summary>
        /// dotnet run --project examples/Host -- [demo] [--web ADDRESS] [--name NAME] [--gamemode ID]
        /// </summary>
        public static void Main(string[] args)
        {
            string web = Option(args, "--web", "http://127.0.0.1:5080");
            string name = Option(args, "--name", "player");
            string gameMode = Option(args, "--gamemode", "");

            // Every text change is printed with the slash-joined object path that PathOf builds.
            TextMeshProUGUI.TextChanged += text => Console.WriteLine($"[screen] {PathOf(text.transform)}: {text.text}");

            // With demo, scene 0 is the demo and the game scene is registered as 1; without it,
            // the game is scene 0.
            if (args.Contains("demo"))
            {
                SceneManager.RegisterScene(0, DemoScene.Build);
                SceneManager.RegisterScene(1, () => GameScene.Build(web, name, gameMode));
            }
            else
            {
                SceneManager.RegisterScene(0, () => GameScene.Build(web, name, gameMode));
            }
            SceneManager.LoadScene(0);
            // Subscribed after LoadScene, so objects shown or hidden while the scene is built are
            // not printed, only later changes.
            GameObject.ActiveChanged += shown => Console.WriteLine($"[screen] {PathOf(shown.transform)}: {(shown.activeSelf ? "shown" : "hidden")}");

            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so input is read on its own background thread, which does
            // not keep the process alive; at the end of input, CompleteAdding lets the loop see
            // IsCompleted.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            float lastFrame = 0f, waitUntil = 0f;
            // Runs until the game quits, or until input has ended and the last wait has elapsed;
            // for example, a piped script that ends in "wait 2" gets two more seconds of frames.
            while (!Application.IsQuitting && !(lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil))
            {
                // At most one line is handled per frame, and none while a wait is pending.
                if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out string line))
                {
                    try
                    {
                        waitUntil = HandleLine(line, (float)clock.Elapsed.TotalSeconds);
                    }
                    catch (Exception exception)
                    {
                        // As in Unity, an exception in an input handler is logged and the game goes on.
                        UnityEngine.Debug.LogError(exception);
                    }
                }

                float now = (float)clock.Elapsed.TotalSeconds;
                // The delta is the real time since the previous frame, so sleep overshoot and slow
                // frames are passed on; the first frame's delta counts from the clock's start.
                Engine.RunFrame(now - lastFrame);
                lastFrame = now;
                Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
            }
        }

        /// <summary>
        /// Hands one input line to the scene; returns the time until which input waits.
        /// </summary>
        private static float HandleLine(string line, float now)
        {
            Console.WriteLine("> " + line);
            // The line splits into at most two parts: the command, and the rest as its argument.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1] : "";
            // A blank line gives null here and so falls to default, which sends the line to chat.
            switch (words.FirstOrDefault())
            {
                case "click":
                    Find<Button>(argument)?.onClick.Invoke();
                    break;
                case "select":
                    // "select Emotes 2" splits at the last space into dropdown "Emotes" and index
                    // 2; with no space, split is -1, and the whole argument serves as both the
                    // name and the index text.
                    int split = argument.LastIndexOf(' ');
                    TMP_Dropdown dropdown = Find<TMP_Dropdown>(split > 0 ? argument.Substring(0, split) : argument);
                    if (dropdown != null && int.TryParse(argument.Substring(split + 1), out int index))
                        dropdown.value = index;
                    break;
                case "toggle":
                    Toggle toggle = Find<Toggle>(argument);
                    if (toggle != null)
                        toggle.isOn = !toggle.isOn;
                    break;
                case "key":
                    // Key names match case-insensitively, so "key space" gives KeyCode.Space.
                    if (Enum.TryParse(argument, true, out KeyCode key))
                        UnityEngine.Input.PressKey(key);
                    break;
                case "axis":
                    // The value is the last word and the axis name is everything before it, so
                    // names may contain spaces, as in "axis Horizontal -1".
                    split = argument.LastIndexOf(' ');
                    if (split > 0 && float.TryParse(argument.Substring(split + 1), out float value))
                        UnityEngine.Input.SetAxis(argument.Substring(0, split), value);
                    break;
                case "wait":
                    // A number that does not parse waits 0 seconds.
                    return now + (float.TryParse(argument, out float seconds) ? seconds : 0f);
                default:
                    if (ChatUI.Instance == null)
                    {
                        Console.WriteLine("There is no chat in this scene.");
                        break;
                    }
                    ChatUI.Instance.ShowInput(true);
                    // ShowInput is called first; the search includes inactive children, and First
                    // throws if there is no input field, which the main loop then logs.
                    TMP_InputField input = ChatUI.Instance.GetComponentsInChildren<TMP_InputField>(true).First();
                    input.text = line;
                    // The untrimmed line is submitted as it was typed.
                    input.onSubmit.Invoke(line);
                    break;
            }
            return now;
        }

        private static T Find<T>(string name)
        {
            // Looks the object up by GameObject name; a missing object and a missing component
            // both print the same message.
            T found = GameObject.Find(name) is GameObject gameObject ? gameObject.GetComponent<T>() : default;
            if (found == null)
                Console.WriteLine($"No {typeof(T).Name} named '{name}'.");
            return found;
        }

        private static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        private static string Option(string[] args, string option, string fallback)
        {
            // An option given as the last argument has no value after it and so falls back to the
            // default.
            int index = Array.IndexOf(args, option);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
        }
    }
}
