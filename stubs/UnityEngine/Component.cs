// Stand-in for the Unity engine (UnityEngine): components, MonoBehaviour with its lifecycle
// methods found by name, coroutines, and transforms composed through their parents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's components in this stub. MonoBehaviour finds lifecycle and message methods
    /// by name through reflection and caches the lookup per type. Coroutines are registered with
    /// the frame loop, which steps them. Transforms derive world position, rotation and scale from
    /// their parent chain.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = gameObject.GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        internal bool IsAwake { get; private set; }
        internal bool IsStarted { get; set; }
        internal bool IsEnabled { get; private set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.IsDone = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Engine.Coroutines.Where(c => c.Owner == (object)this))
                coroutine.IsDone = true;
        }

        internal void Activate()
        {
            if (!IsAwake)
            {
                IsAwake = true;
                Call("Awake");
            }

            if (!IsEnabled && !IsDestroyed && gameObject.activeInHierarchy)
            {
                IsEnabled = true;
                Call("OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (!IsEnabled)
                return;

            IsEnabled = false;
            StopAllCoroutines();
            Call("OnDisable");
        }

        /// <summary>
        /// Calls the lifecycle or message method of that name, private ones included, as Unity does.
        /// An exception is logged and the frame goes on.
        /// </summary>
        internal void Call(string methodName, params object[] args)
        {
            MethodInfo method = FindMethod(GetType(), methodName);
            if (method == null)
                return;

            Engine.UseFrameContext();
            try
            {
                method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError($"{exception.InnerException} (in {GetType().Name}.{methodName} on '{name}')");
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, methodName), out MethodInfo cached))
                    return cached;

                MethodInfo found = null;
                for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                }
                return _methods[(type, methodName)] = found;
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _routines.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal bool IsDone { get; set; }
        internal int ResumeFrame { get; private set; }
        internal float ResumeTime { get; private set; }

        /// <summary>
        /// Runs the routine to its next yield: null waits a frame, WaitForSeconds its time, and an
        /// IEnumerator runs nested.
        /// </summary>
        internal void Step()
        {
            while (!IsDone)
            {
                IEnumerator routine = _routines.Peek();
                if (!routine.MoveNext())
                {
                    _routines.Pop();
                    IsDone = _routines.Count == 0;
                    continue;
                }

                if (routine.Current is IEnumerator nested)
                {
                    _routines.Push(nested);
                    continue;
                }

                // Any other yielded value waits one frame, unlike Unity, where yielding a
                // Coroutine waits until that coroutine finishes and WaitForEndOfFrame or
                // WaitForFixedUpdate have their own timing.
                ResumeFrame = Time.frameCount + 1;
                ResumeTime = routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
                return;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        internal float Seconds { get; }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal IReadOnlyList<Transform> Children => _children;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// Moves this transform to the end of parent's children (or to the scene's roots), running
        /// OnEnable or OnDisable where the move changes what is active.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            List<MonoBehaviour> enabled = GameObject.Behaviours(gameObject.Hierarchy()).Where(b => b.IsEnabled).ToList();

            if (_parent != null)
                _parent._children.Remove(this);
            else
                Engine.Roots.Remove(gameObject);

            // No OnTransformParentChanged or OnTransformChildrenChanged message is sent in this
            // stub, unlike Unity, which sends both on reparenting.
            _parent = parent;

            if (_parent != null)
                _parent._children.Add(this);
            else if (!gameObject.IsAsset)
                Engine.Roots.Add(gameObject);

            if (worldPositionStays)
            {
                position = oldPosition;
                rotation = oldRotation;
            }

            if (wasActive && !gameObject.activeInHierarchy)
                enabled.ForEach(b => b.Deactivate());
            else if (!wasActive)
                gameObject.ActivateHierarchy();
        }
    }

    /// <summary>
    /// Adds nothing to Transform in this stub, unlike Unity, where it carries anchors, pivot and
    /// size for UI layout.
    /// </summary>
    public sealed class RectTransform : Transform
    {
    }
}
