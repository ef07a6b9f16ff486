using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WrongKey.Runtime.UI;

namespace WrongKey.Example
{
    /// <summary>
    /// Does the engine's part on the stand-in: runs the game's load-time bootstrap, optionally
    /// builds the Canvas scene, feeds each input, runs two seconds of frames after it and prints
    /// what was struck and, at the end, what the screen shows.
    /// </summary>
    public static class Program
    {
        const int FramesPerInput = 120;

        public static BattleCanvasPresenter Presenter { get; private set; }

        public static void Main(string[] args)
        {
            bool canvas = args.Contains("--canvas");
            IEnumerable<string> inputs = args.Where(arg => arg != "--canvas");
            if (!inputs.Any()) inputs = ReadLines();
            Boot(canvas);
            foreach (string input in inputs)
            {
                Console.WriteLine("> " + input);
                foreach (string note in Apply(input)) Console.WriteLine("  ♪ " + note);
            }
            Console.WriteLine();
            foreach (string line in ScreenLines()) Console.WriteLine(line);
        }

        static IEnumerable<string> ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null) if (line.Trim().Length > 0) yield return line.Trim();
        }

        /// <summary>Clears the stand-in, calls every [RuntimeInitializeOnLoadMethod] of the game and runs a first frame.</summary>
        public static void Boot(bool canvas)
        {
            EngineHost.Reset();
            foreach (MethodInfo method in typeof(GameApp).Assembly.GetTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) method.Invoke(null, null);
            Presenter = canvas ? BuildScene() : null;
            EngineHost.RunFrames(1);
        }

        /// <summary>
        /// Builds, inactive, an object with BattleCanvasPresenter and fills each empty serialized
        /// reference below it with a child named after the field, then activates it.
        /// </summary>
        public static BattleCanvasPresenter BuildScene()
        {
            var root = new GameObject("Canvas");
            root.SetActive(false);
            var presenter = root.AddComponent<BattleCanvasPresenter>();
            Fill(presenter);
            root.SetActive(true);
            return presenter;
        }

        /// <summary>Fills each empty serialized reference of the component with a new child named after the field.</summary>
        public static void Fill(Component owner)
        {
            foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                // The presenter finds the controller and the IMGUI board itself.
                if (!field.IsDefined(typeof(SerializeField)) || field.GetValue(owner) != null || field.Name == "controller" || field.Name == "legacyUi") continue;
                Type type = field.FieldType;
                if (type.IsArray) field.SetValue(owner, Elements(owner, field.Name, type.GetElementType()));
                else if (type == typeof(GameObject)) field.SetValue(owner, Child(owner.transform, field.Name));
                else if (typeof(Component).IsAssignableFrom(type)) field.SetValue(owner, Add(owner.transform, field.Name, type));
            }
        }

        /// <summary>Only the stage marks, the upgrade slots, the phrase slots and the piano keys have elements.</summary>
        static Array Elements(Component owner, string name, Type type)
        {
            int count = name switch { "stageMarks" or "upgradeSlots" or "slots" => 3, "keys" => 12, _ => 0 };
            Array elements = Array.CreateInstance(type, count);
            if (count == 0) return elements;
            Transform parent = Child(owner.transform, name).transform;
            for (int i = 0; i < count; i++)
            {
                Component element = Add(parent, i.ToString(), type);
                if (element is CanvasPianoKeyView) type.GetField("pitch", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(element, i);
                if (element is CanvasUpgradeSlotView) type.GetField("upgrade", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(element, (Upgrade)i);
                elements.SetValue(element, i);
            }
            return elements;
        }

        static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            return child;
        }

        static Component Add(Transform parent, string name, Type type)
        {
            Component component = Child(parent, name).AddComponent(type);
            Fill(component);
            return component;
        }

        /// <summary>Applies one input, runs two seconds of frames and returns the notes struck meanwhile.</summary>
        public static List<string> Apply(string input)
        {
            int struck = EngineHost.Struck.Count;
            string[] parts = input.Split(':', 2);
            string argument = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "click": EngineHost.Click(Point(argument), 0); break;
                case "rclick": EngineHost.Click(Point(argument), 1); break;
                case "press":
                    // The event system ignores a button that is not interactable or not active.
                    Button button = Find<Button>(argument);
                    if (button.interactable && button.isActiveAndEnabled) button.onClick.Invoke();
                    break;
                case "rpress": Find<IPointerClickHandler>(argument).OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right }); break;
                case "hover": Find<IPointerEnterHandler>(argument).OnPointerEnter(new PointerEventData()); break;
                case "leave": Find<IPointerExitHandler>(argument).OnPointerExit(new PointerEventData()); break;
                case "call": typeof(BattleCanvasPresenter).GetMethod(argument).Invoke(Presenter, null); break;
                default: EngineHost.PressKey(Enum.Parse<KeyCode>(input)); break;
            }
            EngineHost.RunFrames(FramesPerInput);
            return EngineHost.Struck.Skip(struck).Select(note => note.Clip.name + " " + note.Volume.ToString("0.00")).ToList();
        }

        static Vector2 Point(string text)
        {
            string[] xy = text.Split(',');
            return new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
        }

        /// <summary>The first component of that kind at the path of field names below the presenter.</summary>
        public static T Find<T>(string path)
        {
            Transform found = Presenter.transform.Find(path);
            T[] components = found == null ? new T[0] : found.GetComponentsInChildren<T>(true);
            if (components.Length == 0) throw new ArgumentException("No " + typeof(T).Name + " at " + path);
            return components[0];
        }

        /// <summary>
        /// The IMGUI board's labels from the last frame, one a line; with the Canvas scene, each
        /// active TMP_Text as "path: text" and the overlays that are open.
        /// </summary>
        public static List<string> ScreenLines()
        {
            if (Presenter == null) return EngineHost.Labels.ToList();
            var lines = Presenter.GetComponentsInChildren<TMP_Text>(false).Select(label => PathOf(label.transform) + ": " + label.text).ToList();
            string[] overlays = { "main menu", "pause menu", "exit confirmation", "help", "restart", "reward", "ending" };
            string[] roots = { "mainMenuRoot", "pauseMenuRoot", "exitConfirmRoot", "helpModal/root", "restartModal/root", "reward/root", "ending/root" };
            string[] open = overlays.Where((overlay, i) => Presenter.transform.Find(roots[i]).gameObject.activeSelf).ToArray();
            lines.Add("open: " + (open.Length == 0 ? "none" : string.Join(", ", open)));
            if (EngineHost.QuitRequested) lines.Add("quit requested");
            return lines;
        }

        static string PathOf(Transform transform) =>
            transform.parent == null || transform == Presenter.transform ? "" : transform.parent == Presenter.transform ? transform.gameObject.name : PathOf(transform.parent) + "/" + transform.gameObject.name;
    }
}
