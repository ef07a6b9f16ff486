// Stand-in for the Unity engine: time, input, screen, application, IMGUI events and the frame
// loop, with EngineHost as the one entry through which a host drives frames and input and reads
// what was drawn and played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<KeyCode> pendingKeys = new List<KeyCode>();
        static readonly List<Event> pendingEvents = new List<Event>();
        static Vector2 mouse;

        /// <summary>The text of every GUI.Label drawn in the last Repaint, in order.</summary>
        public static IReadOnlyList<string> Labels => GUI.labels;
        /// <summary>Every clip struck by AudioSource.PlayOneShot, with its volume, oldest first.</summary>
        public static IReadOnlyList<(AudioClip Clip, float Volume)> Struck => AudioSource.struck;
        public static bool QuitRequested => Application.quitRequested;

        /// <summary>Clears the scene and every static state, as at the start of a new play session.</summary>
        public static void Reset()
        {
            GameObject.live.Clear();
            MonoBehaviour.all.Clear();
            pendingKeys.Clear();
            pendingEvents.Clear();
            mouse = new Vector2(0, 0);
            Time.unscaledTime = 0;
            Time.frameCount = 0;
            Input.down.Clear();
            Event.current = null;
            GUI.labels.Clear();
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            AudioSource.struck.Clear();
            Application.quitRequested = false;
            Application.targetFrameRate = -1;
            Screen.width = 1440;
            Screen.height = 900;
        }

        /// <summary>The key goes down in the next frame: GetKeyDown sees it and OnGUI gets a KeyDown.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
            pendingEvents.Add(new Event { type = EventType.KeyDown, keyCode = key });
        }

        /// <summary>Moves the pointer there (screen pixels from the top left) and presses a mouse button in the next frame.</summary>
        public static void Click(Vector2 position, int button)
        {
            mouse = position;
            pendingEvents.Add(new Event { type = EventType.MouseDown, button = button });
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>
        /// One frame of 1/60 s: Start where due, Update, coroutines, then OnGUI for Layout, each
        /// queued event and Repaint.
        /// </summary>
        static void RunFrame()
        {
            Time.unscaledTime += 1f / 60f;
            Time.frameCount++;
            Input.down.Clear();
            Input.down.UnionWith(pendingKeys);
            pendingKeys.Clear();
            var events = new List<Event> { new Event { type = EventType.Layout } };
            events.AddRange(pendingEvents);
            events.Add(new Event { type = EventType.Repaint });
            pendingEvents.Clear();

            foreach (MonoBehaviour behaviour in MonoBehaviour.all.ToArray())
                if (!behaviour.started && behaviour.isActiveAndEnabled) { behaviour.started = true; behaviour.Send("Start"); }
            foreach (MonoBehaviour behaviour in MonoBehaviour.all.ToArray())
                if (behaviour.isActiveAndEnabled) behaviour.Send("Update");
            foreach (Coroutine routine in MonoBehaviour.all.SelectMany(b => b.routines).ToArray())
                if (!routine.done && routine.steppedFrame != Time.frameCount) routine.Step();
            foreach (Event e in events)
            {
                if (e.type == EventType.Repaint) GUI.labels.Clear();
                e.mousePosition = mouse;
                Event.current = e;
                foreach (MonoBehaviour behaviour in MonoBehaviour.all.ToArray())
                    if (behaviour.isActiveAndEnabled) behaviour.Send("OnGUI");
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1440;
        public static int height { get; internal set; } = 900;
    }

    public static class Application
    {
        internal static bool quitRequested;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { quitRequested = true; }
    }

    public enum EventType { MouseDown, KeyDown, Repaint, Layout, Used }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public KeyCode keyCode;
        public int button;
        public Vector2 mousePosition;
        public void Use() { type = EventType.Used; }
    }

    public enum KeyCode { None, Backspace, Return, Escape, Space, A, D, E, F, G, H, J, S, T, U, W, Y, KeypadEnter, F1 }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
}
