// Stand-in for the Unity engine (UnityEngine): game objects holding components, with Unity's
// activation rules (Awake and OnEnable on activation, OnDisable on deactivation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        internal IReadOnlyList<Component> Components => _components;
        internal bool ActiveSelf { get; set; } = true;
        /// <summary>
        /// A root outside the scene, as a prefab or a loaded asset is: it never runs its components.
        /// </summary>
        internal bool IsAsset { get; set; }
        internal bool KeepOnLoad { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool isRect = components != null && components.Contains(typeof(RectTransform));
            AttachComponent(isRect ? new RectTransform() : new Transform());
            Engine.Roots.Add(this);

            foreach (Type type in components ?? Type.EmptyTypes)
            {
                if (type != null && type != typeof(RectTransform))
                    AddComponent(type);
            }
        }

        /// <summary>
        /// Stand-in only: raised when an object is shown or hidden with SetActive.
        /// </summary>
        public static event Action<GameObject> ActiveChanged = _ => { };

        public Transform transform => (Transform)_components[0];
        public bool activeSelf => ActiveSelf;
        public bool activeInHierarchy => ActiveSelf && !IsDestroyed
            && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !IsAsset);
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Stand-in only: a game object outside the scene, as a prefab asset is. Build its children
        /// by parenting them first, then adding their components.
        /// </summary>
        public static GameObject CreateAsset(string name, params Type[] components)
        {
            var asset = new GameObject(name, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : null);
            asset.IsAsset = true;
            Engine.Roots.Remove(asset);
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
                asset.AddComponent(type);
            return asset;
        }

        /// <summary>
        /// The first active game object with this name.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.Roots.ToArray().SelectMany(root => root.Hierarchy()).FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                behaviour.Activate();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T found && !component.IsDestroyed)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Hierarchy(includeInactive).SelectMany(go => go._components).Where(c => !c.IsDestroyed).OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            if (ActiveSelf == value)
                return;

            if (value)
            {
                ActiveSelf = true;
                ActivateHierarchy();
            }
            else
            {
                List<MonoBehaviour> enabled = Behaviours(Hierarchy(true)).Where(b => b.IsEnabled).ToList();
                ActiveSelf = false;
                foreach (MonoBehaviour behaviour in enabled)
                    behaviour.Deactivate();
            }

            ActiveChanged(this);
        }

        internal void AttachComponent(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        internal void RemoveComponent(Component component) => _components.Remove(component);

        /// <summary>
        /// This object and its descendants, parents first; inactive branches only when asked for.
        /// </summary>
        internal IEnumerable<GameObject> Hierarchy(bool includeInactive = true)
        {
            if (!includeInactive && !ActiveSelf)
                yield break;

            yield return this;
            foreach (Transform child in transform.Children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Hierarchy(includeInactive))
                    yield return go;
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects)
        {
            return objects.SelectMany(go => go._components).OfType<MonoBehaviour>().ToList();
        }

        /// <summary>
        /// Runs Awake and OnEnable on every behaviour that this activation made active.
        /// </summary>
        internal void ActivateHierarchy()
        {
            if (!activeInHierarchy)
                return;

            foreach (MonoBehaviour behaviour in Behaviours(Hierarchy(false)))
            {
                if (!behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy)
                    behaviour.Activate();
            }
        }
    }
}
