// The player asset's demo scene as Unity would load it: the menus and controls of PlayerAsset/Demo
// and a player model whose parts are blank placeholders (the art is missing).
using System;
using System.Linq;
using MyBlocks;
using MyBlocks.PlayerAsset;
using MyBlocks.PlayerAsset.Demo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class DemoScene
    {
        /// <summary>
        /// Builds the demo in three parts: the player model, a teleporter beside it, and a canvas
        /// whose HUD, menu and start menu buttons and dropdowns are wired to the model's
        /// components.
        /// </summary>
        public static void Build()
        {
            // The model comes first, so its Start runs before the controls that drive it.
            var model = new GameObject("Player", typeof(SharedPlayer), typeof(CosmeticController), typeof(Moving), typeof(Rigidbody2D), typeof(Collider2D));
            model.tag = "Player";
            // Kept inactive while BuildPlayerModel adds its parts and _hats is set, and shown
            // again only afterwards, the same order SceneBuilder.Create keeps for fields set
            // before an object wakes.
            model.SetActive(false);
            PlayerAnimator player = BuildPlayerModel(model, model.GetComponent<SharedPlayer>());
            // Three inactive children named Top Hat, Cap and Crown become the private _hats list,
            // in that order.
            model.GetComponent<CosmeticController>().SetField("_hats", new[] { "Top Hat", "Cap", "Crown" }.Select(name => Hidden(model.transform, name)).ToList());
            model.SetActive(true);

            var teleport = new GameObject("Teleporter", typeof(Collider2D), typeof(Teleport)).GetComponent<Teleport>();
            teleport.transform.position = new Vector3(5, 0, 0);
            teleport.Portal = teleport.gameObject;
            teleport.Player = model;
            teleport.teleportpoint = new GameObject("Teleport Point").transform;
            // The teleporter stands at x = 5 and its teleport point at x = -5, both as top-level
            // objects.
            teleport.teleportpoint.position = new Vector3(-5, 0, 0);

            var game = new GameObject("Canvas", typeof(GameController)).GetComponent<GameController>();
            game._player = player;
            Transform hud = Child<Transform>(game.transform, "HUD"), menu = Child<Transform>(game.transform, "Menu");
            var startMenu = Child<MainMenu>(game.transform, "Start Menu");
            game.Menus = new[] { hud.gameObject, menu.gameObject, startMenu.gameObject };
            // Each button is a child with the name shown, which is the name the host's click
            // command looks up with GameObject.Find.
            Child<Button>(hud, "Open Menu").onClick.AddListener(game.OpenMenu);
            Child<Button>(menu, "Close Menu").onClick.AddListener(game.CloseMenu);
            Child<Button>(startMenu.transform, "Play").onClick.AddListener(startMenu.PlayGame);
            Child<Button>(startMenu.transform, "Close Start Menu").onClick.AddListener(game.CloseStartMenu);
            Child<Button>(startMenu.transform, "Quit").onClick.AddListener(game.CloseGame);

            var hats = Child<DropDownHat>(hud, "Hats");
            hats.cosmeticController = model.GetComponent<CosmeticController>();
            // The dropdown's new index is discarded, and ChangeHat is called with no argument.
            hats.gameObject.AddComponent<TMP_Dropdown>().onValueChanged.AddListener(_ => hats.ChangeHat());

            var emotes = Child<DropdownPlayerLinker>(hud, "Emotes");
            emotes._player = player;
            // Only emotes from Sleep upward are listed, so the first option is Sleep and _offset
            // keeps its enum value.
            emotes._offset = (int)PlayerAnimator.PlayerAnimation.Sleep;
            var emoteDropdown = emotes.gameObject.AddComponent<TMP_Dropdown>();
            // Every PlayerAnimation value at or above _offset becomes an option in Enum.GetValues
            // order, and "Select Emote" is appended after them as the last one.
            emoteDropdown.AddOptions(Enum.GetValues<PlayerAnimator.PlayerAnimation>().Where(emote => (int)emote >= emotes._offset)
                .Select(emote => emote.ToString()).Append("Select Emote").Select(text => new TMP_Dropdown.OptionData { text = text }).ToList());
            // "Select Emote" is chosen before the listener is added on the next line, so this
            // first selection does not call PlayAnimation.
            emoteDropdown.value = emoteDropdown.options.Count - 1;
            emoteDropdown.onValueChanged.AddListener(_ => emotes.PlayAnimation());
            // The list that the dropdown shows when opened, and where it was last scrolled to.
            var list = new GameObject("Dropdown List", typeof(RectTransform));
            // The list starts inactive and is parented without keeping its world position; its
            // setter's private location field points to a separate top-level Dropdown Location
            // object.
            list.SetActive(false);
            list.transform.SetParent(emotes.transform, false);
            list.AddComponent<DropdownLocationSetter>().SetField("location", new GameObject("Dropdown Location", typeof(DropdownLocation)).GetComponent<DropdownLocation>());

            var toggles = Child<ToggleController>(hud, "Cosmetics");
            toggles._player = player;
            foreach (string name in Cosmetics)
                Child<Toggle>(toggles.transform, name);
            // The toggles are created in Cosmetics order, so child 3 is the Armor toggle, matching
            // the slot that Cosmetics marks as the armor.
            toggles.transform.GetChild(3).gameObject.AddComponent<ToggleArmor>()._player = player;
        }
    }
}
