// The player asset's demo scene as Unity would load it: the menus and controls of PlayerAsset/Demo
// and a player model whose parts are blank placeholders (the art is missing).
using System;
using System.Linq;
using MyBlocks;
using MyBlocks.PlayerAsset;
using MyBlocks.PlayerAsset.Demo;
using MyBlocks.PlayerAsset.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class DemoScene
    {
        /// <summary>
        /// Cosmetic slots in order; slot 3 is the armor.
        /// </summary>
        private static readonly string[] Cosmetics = { "Glasses", "Cape", "Sword", "Armor", "Backpack", "Portal Gun", "Skateboard" };

        public static void Build()
        {
            // The model comes first, so its Start runs before the controls that drive it.
            var model = new GameObject("Player", typeof(SharedPlayer), typeof(Animator), typeof(PlayerAnimator), typeof(SoundController),
                typeof(AudioSource), typeof(CosmeticController), typeof(Moving), typeof(Rigidbody2D), typeof(Collider2D));
            model.tag = "Player";
            var player = model.GetComponent<PlayerAnimator>();
            player.SetField("_player", model.GetComponent<SharedPlayer>());
            player.root = Child<Transform>(model.transform, "Root");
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
            player.Cosmetics = Cosmetics.Select(name => Hidden(model.transform, name + " Model")).ToArray();
            player.Cosmetics[6].AddComponent<SkateboardController>()._player = player;
            GameObject portal = Hidden(null, "Portal");
            player.Cosmetics[5].AddComponent<PortalGun>().portal = portal;
            model.GetComponent<SoundController>().sounds = Enumerable.Range(0, 9).Select(_ => new AudioClip()).ToArray();
            model.GetComponent<CosmeticController>().SetField("_hats", new[] { "Top Hat", "Cap", "Crown" }.Select(name => Hidden(model.transform, name)).ToList());

            var animator = model.GetComponent<Animator>();
            animator.AddState("Idle", 0, new IdleState());
            animator.AddState("Jump", 0, new JumpState());
            animator.AddState("DoubleJump", 0, new DoubleJump());
            animator.AddState("SwingSword", 0, new EnableTool { cosmeticTool = 2 });
            animator.AddState("Halt", 2, new Halt());
            animator.AddState("Punch", 2, new PunchState());
            animator.AddState("ShowcaseSet", 3, new ShowcaseSet());
            animator.AddState("Facepalm", 3, new FacepalmState());
            animator.AddState("Sleep", 3, new SleepState());
            animator.AddState("Dab", 3, new DabState());
            animator.AddState("Fart", 3, new FartState());
            animator.AddState("Burn", 3, new BurnState());
            animator.AddState("Die", 3, new DieState());
            animator.AddState("Eat", 3, new EatState());
            animator.AddState("Portal", 3, new PortalState());
            var reset = new ShowcaseReset();
            animator.AddState("ShowcaseReset", 3, reset);
            animator.AddState("Feeder", 3, reset);
            // The default state of each layer.
            animator.Play("Idle");
            animator.Play("Halt");
            animator.Play("ShowcaseSet");

            var teleport = new GameObject("Teleporter", typeof(Collider2D), typeof(Teleport)).GetComponent<Teleport>();
            teleport.transform.position = new Vector3(5, 0, 0);
            teleport.Portal = teleport.gameObject;
            teleport.Player = model;
            teleport.teleportpoint = new GameObject("Teleport Point").transform;
            teleport.teleportpoint.position = new Vector3(-5, 0, 0);

            var game = new GameObject("Canvas", typeof(GameController)).GetComponent<GameController>();
            game._player = player;
            Transform hud = Child<Transform>(game.transform, "HUD"), menu = Child<Transform>(game.transform, "Menu");
            var startMenu = Child<MainMenu>(game.transform, "Start Menu");
            game.Menus = new[] { hud.gameObject, menu.gameObject, startMenu.gameObject };
            Child<Button>(hud, "Open Menu").onClick.AddListener(game.OpenMenu);
            Child<Button>(menu, "Close Menu").onClick.AddListener(game.CloseMenu);
            Child<Button>(startMenu.transform, "Play").onClick.AddListener(startMenu.PlayGame);
            Child<Button>(startMenu.transform, "Close Start Menu").onClick.AddListener(game.CloseStartMenu);
            Child<Button>(startMenu.transform, "Quit").onClick.AddListener(game.CloseGame);

            var hats = Child<DropDownHat>(hud, "Hats");
            hats.cosmeticController = model.GetComponent<CosmeticController>();
            hats.gameObject.AddComponent<TMP_Dropdown>().onValueChanged.AddListener(_ => hats.ChangeHat());

            var emotes = Child<DropdownPlayerLinker>(hud, "Emotes");
            emotes._player = player;
            emotes._offset = (int)PlayerAnimator.PlayerAnimation.Sleep;
            var emoteDropdown = emotes.gameObject.AddComponent<TMP_Dropdown>();
            emoteDropdown.AddOptions(Enum.GetValues<PlayerAnimator.PlayerAnimation>().Where(emote => (int)emote >= emotes._offset)
                .Select(emote => emote.ToString()).Append("Select Emote").Select(text => new TMP_Dropdown.OptionData { text = text }).ToList());
            emoteDropdown.value = emoteDropdown.options.Count - 1;
            emoteDropdown.onValueChanged.AddListener(_ => emotes.PlayAnimation());
            // The list that the dropdown shows when opened, and where it was last scrolled to.
            var list = new GameObject("Dropdown List", typeof(RectTransform));
            list.SetActive(false);
            list.transform.SetParent(emotes.transform, false);
            list.AddComponent<DropdownLocationSetter>().SetField("location", new GameObject("Dropdown Location", typeof(DropdownLocation)).GetComponent<DropdownLocation>());

            var toggles = Child<ToggleController>(hud, "Cosmetics");
            toggles._player = player;
            foreach (string name in Cosmetics)
                Child<Toggle>(toggles.transform, name);
            toggles.transform.GetChild(3).gameObject.AddComponent<ToggleArmor>()._player = player;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return typeof(T) == typeof(Transform) ? child.GetComponent<T>() : child.AddComponent<T>();
        }

        /// <summary>
        /// An inactive placeholder, shown by the code that drives it.
        /// </summary>
        private static GameObject Hidden(Transform parent, string name)
        {
            var hidden = new GameObject(name);
            hidden.SetActive(false);
            hidden.transform.SetParent(parent, false);
            return hidden;
        }
    }
}
