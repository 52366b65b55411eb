// Stands in for the Unity engine's player loop: the frame loop, and the host API (not an engine member) that the example and the tests drive it with.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine
{
    // One thing a Repaint pass drew. Kind: "label", "button", "field", "slider" (Text = value), "texture" (Text null).
    public sealed class Drawn
    {
        public string Kind;
        public string Text;
        public Rect Rect;
        public bool Enabled;
    }

    public static class EngineHost
    {
        // Sleep so frames follow real time (~60 fps); false in tests.
        public static bool RealTime;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int frame;
        internal static bool quitRequested;
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<System.Type, MethodInfo[]> messages = new Dictionary<System.Type, MethodInfo[]>();
        static readonly string[] messageNames = { "Awake", "Start", "Update", "LateUpdate", "OnGUI", "OnDestroy", "OnApplicationQuit" };
        static LoopContext context = new LoopContext();
        static int sequence, padIds;
        static IReadOnlyList<Drawn> drawn = new Drawn[0];

        // Input staged by the host, applied at the start of the next frame.
        static readonly Dictionary<ButtonControl, int> holds = new Dictionary<ButtonControl, int>();
        static readonly HashSet<ButtonControl> fresh = new HashSet<ButtonControl>();
        static Vector2? mouseTo;
        static float scrollBy;
        static bool clickNext, clickRight, clickNow, padChange;
        static string typedNext;
        static Gamepad nextPad;

        public static bool QuitRequested => quitRequested;

        // What the last Repaint pass drew, in draw order.
        public static IReadOnlyList<Drawn> Screen => drawn;

        // Continuations of the game's awaits run on the frame loop, once per frame before Update.
        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) { queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state)); }

            public override SynchronizationContext CreateCopy() { return this; }

            internal void Run()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.Key(item.Value); }
                    catch (Exception e) { Log("continuation", e); }
                }
            }
        }

        internal static void Install()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        // How many exceptions the game's callbacks, coroutines and continuations threw since Reset.
        public static int Errors { get; private set; }

        static void Log(string where, Exception e) { Errors++; Console.Error.WriteLine("exception in " + where + ": " + e); }

        static void Call(Action message)
        {
            if (message == null) return;
            try { message(); }
            catch (Exception e) { Log(message.Method.DeclaringType.Name + "." + message.Method.Name, e); }
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.owner.activeInHierarchy; }

        // Message methods are private (or any) instance methods without parameters, found by name.
        internal static void Register(MonoBehaviour b)
        {
            System.Type type = b.GetType();
            if (!messages.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[messageNames.Length];
                for (int i = 0; i < messageNames.Length; i++)
                for (System.Type t = type; t != null && t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(messageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                messages[type] = found;
            }
            Action Bind(int i) { return found[i] == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), b, found[i]); }
            b.awake = Bind(0); b.start = Bind(1); b.update = Bind(2); b.lateUpdate = Bind(3);
            b.onGUI = Bind(4); b.onDestroy = Bind(5); b.onApplicationQuit = Bind(6);
            b.order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            b.sequence = ++sequence;
            int at = behaviours.Count;
            while (at > 0 && behaviours[at - 1].order > b.order) at--;
            behaviours.Insert(at, b);
            Call(b.awake);
        }

        internal static void StartCoroutine(Coroutine c)
        {
            c.steppedFrame = frame;
            coroutines.Add(c);
            Step(c);
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Log("coroutine of " + c.owner.GetType().Name, e); more = false; }
            if (!more) { coroutines.Remove(c); return; }
            // Only WaitForSeconds delays a coroutine; any other yielded value resumes it on the
            // next frame. In Unity, yielding another coroutine waits for it to finish, and
            // WaitForEndOfFrame or WaitForFixedUpdate wait for their own points in the frame.
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        internal static void ScheduleDestroy(Object target, float at) { doomed.Add(new KeyValuePair<Object, float>(target, at)); }

        // Run exactly one frame.
        public static void Frame()
        {
            var clock = Stopwatch.StartNew();
            Install();
            frame++;
            ApplyInput();
            context.Run();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && !b.started) { b.started = true; Call(b.start); }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && b.started) Call(b.update);
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!coroutines.Contains(c)) continue;
                if (!Live(c.owner)) { coroutines.Remove(c); continue; }
                if (c.steppedFrame == frame || Time.time < c.resumeAt) continue;
                c.steppedFrame = frame;
                Step(c);
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (Live(b) && b.started) Call(b.lateUpdate);
            if (clickNow)
            {
                GuiPass(EventType.MouseDown);
                GuiPass(Event.MouseUp);
            }
            GuiPass(EventType.Repaint);
            GUI.typed = null;
            DestroyDue();
            // Time moves by the fixed Time.FrameSeconds however long the frame really took, and
            // only after the frame, so the first frame sees 0. In Unity, deltaTime follows real
            // time, and RealTime here only sleeps.
            Time.time += Time.FrameSeconds;
            Time.unscaledTime += Time.FrameSeconds;
            double rest = 1000.0 / 60 - clock.Elapsed.TotalMilliseconds;
            if (RealTime && rest > 0) Thread.Sleep(TimeSpan.FromMilliseconds(rest));
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>
        /// OnGUI gets only these event types here, with no Layout pass and no keyboard events.
        /// Unity sends a Layout event before each event, and sends key events too.
        /// </summary>
        static void GuiPass(EventType type)
        {
            GUI.buttons = GUI.fields = 0;
            if (type == EventType.Repaint) GUI.drawn = new List<Drawn>();
            Event.pass = new Event(type);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!Live(b) || !b.started || b.onGUI == null) continue;
                GUI.matrix = Matrix4x4.identity;
                GUI.color = Color.white;
                GUI.enabled = true;
                Call(b.onGUI);
            }
            Event.pass = null;
            if (type == Event.MouseUp) GUI.pressedButton = -1;
            if (type == EventType.Repaint) { drawn = GUI.drawn; GUI.drawn = null; }
        }

        static void DestroyDue()
        {
            while (true)
            {
                var due = new List<Object>();
                for (int i = doomed.Count - 1; i >= 0; i--)
                {
                    if (doomed[i].Value > Time.time) continue;
                    due.Insert(0, doomed[i].Key);
                    doomed.RemoveAt(i);
                }
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var tree = new List<GameObject>();
                Gather(go, tree);
                // OnDestroy runs for every behaviour in the tree that is not yet destroyed. Unity
                // skips OnDestroy on objects that were never active.
                foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed) Call(b.onDestroy);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (o is Transform) { }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) Call(b.onDestroy);
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) Gather(child.gameObject, tree);
        }

        // As a window's close button: OnApplicationQuit on every live behaviour, then PlayerPrefs written.
        public static void Close()
        {
            // Only OnApplicationQuit runs here, and the objects stay alive. When Unity quits, it
            // also calls OnDisable and OnDestroy on them.
            Install();
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed) Call(b.onApplicationQuit);
            PlayerPrefs.Save();
        }

        // Destroy every object (no callbacks), drop coroutines and posted continuations, clear input
        // and records, Time back to 0, QuitRequested false, Random seeded alike; PlayerPrefs reloaded from the data folder.
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
            context = new LoopContext();
            Install();
            holds.Clear();
            fresh.Clear();
            foreach (ButtonControl c in Buttons()) { c.down = false; c.downFrame = -1; }
            Keyboard.current.anyKey.down = false;
            Mouse.current.position.value = Vector2.zero;
            Mouse.current.scroll.value = Vector2.zero;
            mouseTo = null;
            scrollBy = 0;
            clickNext = clickNow = padChange = false;
            typedNext = null;
            nextPad = null;
            Gamepad.current = null;
            GUI.Reset();
            GUI.color = Color.white;
            GUI.enabled = true;
            GUI.matrix = Matrix4x4.identity;
            drawn = new Drawn[0];
            frame = 0;
            Time.time = Time.unscaledTime = 0;
            quitRequested = false;
            Errors = 0;
            Random.source = new System.Random(0);
            Resources.Clear();
            Application.openedUrls.Clear();
            PlayerPrefs.Reload();
        }

        // Down in the next frame, released in the frame after.
        public static void Press(string key) { Hold(key, 1); }

        public static void Hold(string key, int frames)
        {
            ButtonControl c = Control(key);
            holds[c] = frames;
            fresh.Add(c);
        }

        // A canvas point, origin top left: the mouse moves there, the button is down for one frame,
        // and that frame's GUI gets a MouseDown and a MouseUp pass.
        public static void Click(float x, float y, bool right = false)
        {
            MoveMouse(x, y);
            ButtonControl button = right ? Mouse.current.rightButton : Mouse.current.leftButton;
            holds[button] = 1;
            fresh.Add(button);
            clickNext = true;
            clickRight = right;
        }

        // A left-button drag on the canvas: pressed at the first point (that frame's GUI gets the
        // click), held while the pointer moves to the second over the given frames, then released.
        public static void Drag(float x1, float y1, float x2, float y2, int frames)
        {
            Click(x1, y1);
            holds[Mouse.current.leftButton] = frames + 1;
            for (int i = 1; i <= frames; i++) { Frame(); MoveMouse(x1 + (x2 - x1) * i / frames, y1 + (y2 - y1) * i / frames); }
            Frame();
        }

        public static void MoveMouse(float x, float y) { mouseTo = new Vector2(x, UnityEngine.Screen.height - y); }

        public static void Scroll(float y) { scrollBy += y; }

        // Into the focused text field; "\b" deletes one character.
        public static void Type(string text) { typedNext += text; }

        public static void ConnectPad()
        {
            nextPad = new Gamepad { deviceId = ++padIds, description = new InputDeviceDescription { manufacturer = "" } };
            padChange = true;
        }

        public static void DisconnectPad()
        {
            nextPad = null;
            padChange = true;
        }

        // Keyboard control names without "Key" ("e", "enter", "leftArrow", "digit1"), "1".."9" and
        // "up"/"down"/"left"/"right"; gamepad names as "pad.buttonSouth", "pad.start", "pad.dpad.up".
        static ButtonControl Control(string key)
        {
            string k = key.ToLowerInvariant();
            if (k.StartsWith("pad."))
            {
                Gamepad pad = padChange ? nextPad : Gamepad.current;
                if (pad == null) throw new ArgumentException("no gamepad connected: " + key);
                string n = k.Substring(4);
                if (n.EndsWith("button")) n = n.Substring(0, n.Length - 6);
                if (pad.Buttons().TryGetValue(n, out ButtonControl b)) return b;
                throw new ArgumentException("unknown gamepad control: " + key);
            }
            if (k.Length == 1 && char.IsDigit(k[0])) k = "digit" + k;
            if (k == "up" || k == "down" || k == "left" || k == "right") k += "arrow";
            if (k.EndsWith("key") && !Keyboard.current.keys.ContainsKey(k)) k = k.Substring(0, k.Length - 3);
            if (Keyboard.current.keys.TryGetValue(k, out KeyControl c)) return c;
            throw new ArgumentException("unknown key: " + key);
        }

        static List<ButtonControl> Buttons()
        {
            var all = new List<ButtonControl>(Keyboard.current.keys.Values) { Mouse.current.leftButton, Mouse.current.rightButton };
            if (Gamepad.current != null) all.AddRange(Gamepad.current.Buttons().Values);
            return all;
        }

        static void ApplyInput()
        {
            if (padChange) { Gamepad.current = nextPad; padChange = false; }
            if (mouseTo.HasValue) { Mouse.current.position.value = mouseTo.Value; mouseTo = null; }
            Mouse.current.scroll.value = new Vector2(0, scrollBy);
            scrollBy = 0;
            bool anyDown = false, anyNew = false;
            foreach (ButtonControl c in Buttons())
            {
                if (holds.TryGetValue(c, out int n))
                {
                    if (!c.down || fresh.Contains(c)) c.downFrame = frame;
                    c.down = true;
                    if (n <= 1) holds.Remove(c);
                    else holds[c] = n - 1;
                }
                else c.down = false;
                if (c is KeyControl) { anyDown |= c.down; anyNew |= c.wasPressedThisFrame; }
            }
            fresh.Clear();
            ButtonControl any = Keyboard.current.anyKey;
            any.down = anyDown;
            if (anyNew) any.downFrame = frame;
            clickNow = clickNext;
            clickNext = false;
            GUI.leftClick = !clickRight;
            GUI.typed = typedNext;
            typedNext = null;
        }
    }
}
