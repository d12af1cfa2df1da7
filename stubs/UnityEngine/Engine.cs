// Stand-in for the Unity engine's player loop (stand-in only): one call runs one frame.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: runs frames as Unity's player loop does, for the host and the tests.
    /// </summary>
    public static class Engine
    {
        private static readonly List<Object> _pendingDestroys = new List<Object>();
        private static readonly FrameSynchronizationContext _context = new FrameSynchronizationContext();
        private static float _fixedTimeLeft;

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs one frame of deltaTime seconds: Start of new behaviours, FixedUpdate steps, Update,
        /// awaited continuations, coroutines, LateUpdate, then the destroys of the frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            UseFrameContext();
            Time.Advance(deltaTime);

            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                if (!behaviour.IsStarted && behaviour.IsEnabled)
                {
                    behaviour.IsStarted = true;
                    behaviour.Call("Start");
                }
            }

            for (_fixedTimeLeft += deltaTime; _fixedTimeLeft >= Time.fixedDeltaTime; _fixedTimeLeft -= Time.fixedDeltaTime)
            {
                Run("FixedUpdate");
                Physics2D.Step();
            }

            Run("Update");
            _context.RunPosted();

            foreach (Coroutine coroutine in Coroutines.ToList())
            {
                if (!coroutine.IsDone && Time.frameCount >= coroutine.ResumeFrame && Time.time >= coroutine.ResumeTime)
                    coroutine.Step();
            }
            Coroutines.RemoveAll(c => c.IsDone);

            Run("LateUpdate");

            while (_pendingDestroys.Count > 0)
            {
                Object obj = _pendingDestroys[0];
                _pendingDestroys.RemoveAt(0);
                DestroyNow(obj);
            }

            Input.EndFrame();
        }

        /// <summary>
        /// Destroys every object of the scene at once, kept ones included, and restarts the clock.
        /// </summary>
        public static void Reset()
        {
            UseFrameContext();
            foreach (GameObject root in Roots.ToList())
                DestroyNow(root);
            _pendingDestroys.Clear();
            Coroutines.Clear();
            Time.Advance(-Time.time);
            Input.Reset();
        }

        internal static void QueueDestroy(Object obj) => _pendingDestroys.Add(obj);

        /// <summary>
        /// Awaits in game code resume inside the frame loop, whichever thread runs the game.
        /// </summary>
        internal static void UseFrameContext() => SynchronizationContext.SetSynchronizationContext(_context);

        /// <summary>
        /// OnDisable then OnDestroy, and the object and its children compare equal to null.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
                return;

            if (obj is GameObject gameObject)
            {
                List<GameObject> objects = gameObject.Hierarchy().ToList();
                List<MonoBehaviour> behaviours = GameObject.Behaviours(objects).ToList();
                behaviours.ForEach(b => b.Deactivate());
                behaviours.Where(b => b.IsAwake).ToList().ForEach(b => b.Call("OnDestroy"));
                foreach (GameObject go in objects)
                {
                    go.IsDestroyed = true;
                    foreach (Component component in go.Components)
                        component.IsDestroyed = true;
                }

                Transform parent = gameObject.transform.parent;
                if (parent != null && !parent.IsDestroyed)
                    gameObject.transform.SetParent(null, false);
                Roots.Remove(gameObject);
                return;
            }

            if (obj is MonoBehaviour behaviour)
            {
                behaviour.Deactivate();
                if (behaviour.IsAwake)
                    behaviour.Call("OnDestroy");
            }

            (obj as Component)?.gameObject.RemoveComponent((Component)obj);
            obj.IsDestroyed = true;
        }

        internal static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.Behaviours(Roots.ToList().SelectMany(root => root.Hierarchy(false))).Where(b => b.IsEnabled).ToList();
        }

        private static void Run(string methodName)
        {
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                if (behaviour.IsEnabled && !behaviour.IsDestroyed)
                {
                    if (!behaviour.IsStarted)
                    {
                        behaviour.IsStarted = true;
                        behaviour.Call("Start");
                    }
                    behaviour.Call(methodName);
                }
            }
        }

        /// <summary>
        /// Runs awaited continuations inside the frame loop, as Unity's synchronization context does.
        /// </summary>
        private sealed class FrameSynchronizationContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

            internal void RunPosted()
            {
                int count = _posted.Count;
                for (int i = 0; i < count && _posted.TryDequeue(out var posted); i++)
                    posted.Callback(posted.State);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            time += seconds;
            deltaTime = seconds;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        G,
        T,
        Space
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static float GetAxisRaw(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>
        /// Stand-in only: the key counts as pressed during the next frame.
        /// </summary>
        public static void PressKey(KeyCode key) => _keysDown.Add(key);

        /// <summary>
        /// Stand-in only: holds an axis (such as "Horizontal") at a value until it is set again.
        /// </summary>
        public static void SetAxis(string axisName, float value) => _axes[axisName] = value;

        internal static void EndFrame() => _keysDown.Clear();

        internal static void Reset()
        {
            _keysDown.Clear();
            _axes.Clear();
        }
    }
}
