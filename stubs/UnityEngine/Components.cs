// Stand-in for the Unity engine (UnityEngine): cameras, renderers, particles, audio and 2D physics,
// reduced to the state the game reads; 2D colliders raise trigger enter and exit when their boxes
// start or stop overlapping.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        /// <summary>
        /// The first active camera of the scene.
        /// </summary>
        public static Camera main => Engine.Roots.ToList().SelectMany(root => root.GetComponentsInChildren<Camera>()).FirstOrDefault();
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[0];
        private Material[] _instances;

        /// <summary>
        /// This renderer's own copies of its materials, made on first use as in Unity.
        /// </summary>
        public Material[] materials
        {
            get => _instances ??= _materials.Select(material => new Material(material)).ToArray();
            set => (_materials, _instances) = (value, null);
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Component
    {
        [SerializeField] private AudioClip _clip;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class Collider2D : Component
    {
        /// <summary>
        /// Size of the collider's box, centred on its transform.
        /// </summary>
        public Vector2 size = new Vector2(1, 1);

        internal bool Overlaps(Collider2D other)
        {
            Vector2 a = transform.position, b = other.transform.position;
            return Math.Abs(a.x - b.x) * 2 < size.x + other.size.x && Math.Abs(a.y - b.y) * 2 < size.y + other.size.y;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }
    }

    /// <summary>
    /// The trigger step that runs after each FixedUpdate.
    /// </summary>
    internal static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Step()
        {
            List<Collider2D> colliders = Engine.Roots.ToList().SelectMany(root => root.GetComponentsInChildren<Collider2D>()).ToList();
            foreach (Collider2D a in colliders)
            {
                foreach (Collider2D b in colliders.Where(b => b != a))
                {
                    bool overlaps = a.Overlaps(b);
                    if (overlaps && _touching.Add((a, b)))
                        Send(a, "OnTriggerEnter2D", b);
                    else if (!overlaps && _touching.Remove((a, b)))
                        Send(a, "OnTriggerExit2D", b);
                }
            }
            _touching.RemoveWhere(pair => pair.Item1 == null || pair.Item2 == null);
        }

        private static void Send(Collider2D to, string message, Collider2D other)
        {
            foreach (MonoBehaviour behaviour in to.gameObject.Components.OfType<MonoBehaviour>().ToList())
                behaviour.Call(message, other);
        }
    }
}
