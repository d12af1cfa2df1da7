// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's
// "destroyed equals null" comparison, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        internal bool IsDestroyed { get; set; }

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Returns only the name; Unity's Object.ToString adds the type, as "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;
        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.IsDestroyed;
            bool yNull = ReferenceEquals(y, null) || y.IsDestroyed;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Copies original's hierarchy under parent, keeping its local placement. References inside
        /// the copy point at the copied objects; references outside it are kept.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            if (source == null)
            {
                var clone = (T)original.MemberwiseClone();
                clone.name = original.name + "(Clone)";
                return clone;
            }

            var copies = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopySerializedFields(from, (Component)pair.Value, copies);
            }

            copy.transform.SetParent(parent, false);
            copy.ActivateHierarchy();
            return (T)copies[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original, null);
            Transform transform = copy is Component component ? component.transform : (copy as GameObject).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        /// <summary>
        /// Destroys the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                Engine.QueueDestroy(obj);
        }

        /// <summary>
        /// Keeps the object's root alive when another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject != null)
                gameObject.transform.root.gameObject.KeepOnLoad = true;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? typeof(RectTransform) : null);
            copy.IsAsset = true;
            copy.tag = source.tag;
            copy.ActiveSelf = source.activeSelf;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;

            foreach (Component component in source.Components.Skip(1))
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(componentCopy);
                copies[component] = componentCopy;
            }

            foreach (Transform child in source.transform.Children)
                CopyHierarchy(child.gameObject, copies).transform.SetParent(copy.transform, false);

            copy.IsAsset = false;
            return copy;
        }

        private static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> copies)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
                field.SetValue(to, CopyValue(field.GetValue(from), copies));
        }

        /// <summary>
        /// Fields that Unity serializes: public or [SerializeField], not static, readonly, NonSerialized
        /// or delegates.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields are chosen by attribute only, so a public field of a type Unity does
                    // not serialize, such as a Dictionary, still counts here, while Unity skips
                    // it.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute))
                        && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        yield return field;
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object obj:
                    return copies.TryGetValue(obj, out Object copy) ? copy : obj;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), copies), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        listCopy.Add(CopyValue(item, copies));
                    return listCopy;
                default:
                    // Any other reference value, such as an instance of a plain serializable
                    // class, is shared by the original and the copy, whereas Unity's Instantiate
                    // gives the copy its own instance.
                    return value;
            }
        }
    }

    /// <summary>
    /// Stand-in only: what a scene or prefab asset holds for an object's serialized fields.
    /// </summary>
    public static class SerializedFields
    {
        /// <summary>
        /// Sets a serialized field (public or [SerializeField], private ones included) by name.
        /// </summary>
        public static T SetField<T>(this T obj, string fieldName, object value) where T : Object
        {
            Object.SerializedFields(obj.GetType()).First(f => f.Name == fieldName).SetValue(obj, value);
            return obj;
        }
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}
