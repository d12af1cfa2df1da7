// What the host's scenes share: objects built as a scene or prefab asset holds them, and the
// player model of PlayerAsset with its parts as blank placeholders (the art is missing).
using System;
using System.Linq;
using MyBlocks;
using MyBlocks.PlayerAsset;
using MyBlocks.PlayerAsset.States;
using UnityEngine;

namespace Host
{
    internal static class SceneBuilder
    {
        /// <summary>
        /// Seconds that each clip of the model plays (the clips are missing), the punch's aside.
        /// </summary>
        public const float ClipLength = 1f;

        /// <summary>
        /// Cosmetic slots in order; slot 3 is the armor.
        /// </summary>
        public static readonly string[] Cosmetics = { "Glasses", "Cape", "Sword", "Armor", "Backpack", "Portal Gun", "Skateboard" };

        /// <summary>
        /// Adds the model's components and parts, and the states and transitions its Animator controller
        /// holds.
        /// </summary>
        public static PlayerAnimator BuildPlayerModel(GameObject model, SharedPlayer sharedPlayer)
        {
            var player = model.AddComponent<PlayerAnimator>();
            var animator = model.AddComponent<Animator>();
            model.AddComponent<SoundController>().sounds = Enumerable.Range(0, 9).Select(_ => new AudioClip()).ToArray();
            model.AddComponent<AudioSource>();
            player.SetField("_player", sharedPlayer);
            player.root = Child<Transform>(model.transform, "Root");
            // Body is a child of Root rather than of the model, while the punch hand is a direct
            // child of the model.
            player._playerSkinnedMeshRenderer = Child<SkinnedMeshRenderer>(player.root, "Body");
            player._playerSkinnedMeshRenderer.materials = new[] { new Material(), new Material(), new Material() };
            player._handSkinnedMeshRenderer = Child<SkinnedMeshRenderer>(model.transform, "Punch Hand");
            player._handSkinnedMeshRenderer.materials = new[] { new Material(), new Material() };
            player.HAND = player._handSkinnedMeshRenderer.gameObject;
            player.handIKL = Hidden(model.transform, "Hand IK L").transform;
            player.handIKR = Hidden(model.transform, "Hand IK R").transform;
            player._smoke = Child<ParticleSystem>(model.transform, "Smoke");
            player._zzz = Child<ParticleSystem>(model.transform, "Zzz");
            player._fart = Child<ParticleSystem>(model.transform, "Fart");
            // Each cosmetic is an inactive child named after its slot plus " Model", so
            // player.Cosmetics[i] lines up with slot i.
            player.Cosmetics = Cosmetics.Select(name => Hidden(model.transform, name + " Model")).ToArray();
            player.Cosmetics[6].AddComponent<SkateboardController>()._player = player;
            // The portal gun gets an inactive Portal object, which is also a child of the model.
            player.Cosmetics[5].AddComponent<PortalGun>().portal = Hidden(model.transform, "Portal");

            // The first state of each layer is its default one.
            animator.AddState("Idle", 0, new IdleState());
            animator.AddState("Jump", 0, new JumpState());
            animator.AddState("DoubleJump", 0, new DoubleJump());
            // SwingSword is reached from Idle when action equals SwingSword's value, and it
            // returns after ClipLength.
            animator.AddState("SwingSword", 0, new EnableTool { cosmeticTool = 2 });
            // Layer 2 starts in Halt and layer 3 in ShowcaseSet; no state is added on layer 1.
            animator.AddState("Halt", 2, new Halt());
            animator.AddState("Punch", 2, new PunchState());
            animator.AddState("ShowcaseSet", 3, new ShowcaseSet());
            var emotes = new (PlayerAnimator.PlayerAnimation, StateMachineBehaviour)[]
            {
                (PlayerAnimator.PlayerAnimation.Facepalm, new FacepalmState()),
                (PlayerAnimator.PlayerAnimation.Sleep, new SleepState()),
                (PlayerAnimator.PlayerAnimation.Dab, new DabState()),
                (PlayerAnimator.PlayerAnimation.Fart, new FartState()),
                (PlayerAnimator.PlayerAnimation.Burn, new BurnState()),
                (PlayerAnimator.PlayerAnimation.Die, new DieState()),
                (PlayerAnimator.PlayerAnimation.Eat, new EatState()),
                (PlayerAnimator.PlayerAnimation.Portal, new PortalState())
            };
            // ShowcaseSet goes to each emote when the int parameter action equals the emote's
            // value; after ClipLength the emote goes to ShowcaseReset, which returns to
            // ShowcaseSet at once, so layer 3 cycles Set, emote, Reset, Set.
            foreach (var (emote, state) in emotes)
            {
                animator.AddState(emote.ToString(), 3, state);
                animator.AddTransition("ShowcaseSet", emote.ToString(), "action", (int)emote);
                animator.AddTransition(emote.ToString(), "ShowcaseReset", ClipLength);
            }
            var reset = new ShowcaseReset();
            animator.AddState("ShowcaseReset", 3, reset);
            // Feeder shares the same ShowcaseReset instance and gets no transitions here.
            animator.AddState("Feeder", 3, reset);
            animator.AddTransition("ShowcaseReset", "ShowcaseSet", 0f);

            // The jump parameter moves Idle to Jump and Jump to DoubleJump, and both return to
            // Idle after ClipLength.
            animator.AddTransition("Idle", "Jump", "jump");
            animator.AddTransition("Jump", "DoubleJump", "jump");
            animator.AddTransition("Jump", "Idle", ClipLength);
            animator.AddTransition("DoubleJump", "Idle", ClipLength);
            animator.AddTransition("Idle", "SwingSword", "action", (int)PlayerAnimator.PlayerAnimation.SwingSword);
            animator.AddTransition("SwingSword", "Idle", ClipLength);
            animator.AddTransition("Halt", "Punch", "punch");
            // Punch returns to Halt after MaxPunchTime rather than ClipLength.
            animator.AddTransition("Punch", "Halt", PlayerAnimator.MaxPunchTime);
            return player;
        }

        /// <summary>
        /// A scene object whose fields setup sets before it wakes, as a scene asset holds them.
        /// </summary>
        public static T Create<T>(string name, Action<T> setup = null) where T : Component
        {
            // The object stays inactive while T is added and setup runs, so setup's fields are in
            // place when it becomes active; a null setup just adds T and activates the object.
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            T component = gameObject.AddComponent<T>();
            setup?.Invoke(component);
            gameObject.SetActive(true);
            return component;
        }

        public static T Asset<T>(string name) where T : Component
        {
            // Unlike Create, this builds through GameObject.CreateAsset, with T as the only
            // component added.
            return GameObject.CreateAsset(name, typeof(T)).GetComponent<T>();
        }

        public static T Child<T>(Transform parent, string name) where T : Component
        {
            // Only a RectTransform request creates the child with a RectTransform; other types are
            // looked up first, so an existing component such as Transform is returned instead of
            // being added twice.
            var child = new GameObject(name, typeof(T) == typeof(RectTransform) ? typeof(RectTransform) : null);
            child.transform.SetParent(parent, false);
            return child.GetComponent<T>() ?? child.AddComponent<T>();
        }

        /// <summary>
        /// An inactive placeholder, shown by the code that drives it.
        /// </summary>
        public static GameObject Hidden(Transform parent, string name)
        {
            var hidden = new GameObject(name);
            // The object is deactivated before parenting, so it is never active under its parent
            // until other code shows it.
            hidden.SetActive(false);
            hidden.transform.SetParent(parent, false);
            return hidden;
        }
    }
}
