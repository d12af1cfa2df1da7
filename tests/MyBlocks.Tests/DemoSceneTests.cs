/*
 * Runs the demo scene built by DemoScene.Build. The constructor resets the engine, loads that
 * scene as build index 0 and runs one frame before picking up the player and its Animator. xUnit
 * runs the constructor again for each test, so every test starts from a fresh scene. Click and
 * Toggle use the scene's UI by object name and then run one 0.02 s frame, so that whatever the
 * change sets off in the next frame has happened before the asserts. The tests cover the menus and
 * pause value, hat and emote dropdowns, cosmetics and armor, the portal gun and skateboard, the
 * dropdown list position, movement and teleporting, and loading the next scene.
 */
using System.Linq;
using Host;
using MyBlocks.PlayerAsset;
using MyBlocks.PlayerAsset.Demo;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MyBlocks.Tests
{
    public class DemoSceneTests
    {
        private readonly PlayerAnimator _player;
        private readonly Animator _anim;

        public DemoSceneTests()
        {
            Engine.Reset();
            SceneManager.RegisterScene(0, DemoScene.Build);
            SceneManager.LoadScene(0);
            Engine.RunFrame(0.02f);
            _player = GameObject.Find("Player").GetComponent<PlayerAnimator>();
            _anim = _player.GetComponent<Animator>();
        }

        private static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

        private static void Click(string name)
        {
            Find<Button>(name).onClick.Invoke();
            Engine.RunFrame(0.02f);
        }

        private static void Toggle(string name)
        {
            // Flipping the value guarantees a change, and the Toggle stub raises onValueChanged
            // only when the value changes.
            Find<Toggle>(name).isOn = !Find<Toggle>(name).isOn;
            Engine.RunFrame(0.02f);
        }

        [Fact]
        public void TheStartMenuShowsPausedAndTheMenuOpensAndCloses()
        {
            GameObject[] menus = Find<GameController>("Canvas").Menus;
            // Index 2 is the start menu, 1 the menu opened by Open Menu, and 0 what both close
            // buttons return to.
            Assert.Equal(new[] { false, false, true }, menus.Select(menu => menu.activeSelf));
            Assert.Equal(0f, _anim.GetFloat("pause"));

            Click("Close Start Menu");
            Engine.RunFrame(0.02f);
            Assert.Equal(new[] { true, false, false }, menus.Select(menu => menu.activeSelf));
            Assert.Equal(1f, _anim.GetFloat("pause"));

            Click("Open Menu");
            Assert.Equal(new[] { false, true, false }, menus.Select(menu => menu.activeSelf));
            // The open menu is checked through the static PlayerAnimator._pause instead of the
            // Animator's "pause" float.
            Assert.Equal(0f, PlayerAnimator._pause);

            Click("Close Menu");
            Assert.Equal(new[] { true, false, false }, menus.Select(menu => menu.activeSelf));
            Assert.Equal(1f, PlayerAnimator._pause);
        }

        [Fact]
        public void TheHatListEndsWithItsPlaceholderAndShowsTheChosenHat()
        {
            Click("Close Start Menu");
            var dropdown = Find<TMP_Dropdown>("Hats");
            Assert.Equal(new[] { "Top Hat", "Cap", "Crown", "Select Hat" }, dropdown.options.Select(option => option.text));
            // The placeholder sits last, at index 3, and stays selected while no hat is chosen.
            Assert.Equal(3, dropdown.value);

            dropdown.value = 1;
            Assert.Equal(new[] { false, true, false }, Find<CosmeticController>("Player").GetHatList().Select(hat => hat.activeSelf));
            // Choosing index 1, Cap, shows only the second hat, and the dropdown goes straight
            // back to the placeholder.
            Assert.Equal(3, dropdown.value);
        }

        [Fact]
        public void AnEmoteFromTheDropdownPlaysWithItsOffsetLocksItAndResetsAfterItsClip()
        {
            Click("Close Start Menu");
            // Turning the backpack on makes Cosmetics[4] active, so its hiding during the emote
            // can be seen.
            Toggle("Backpack");
            var dropdown = Find<TMP_Dropdown>("Emotes");
            Assert.Equal("Select Emote", dropdown.options[dropdown.value].text);

            dropdown.value = 1;
            Assert.Equal("Select Emote", dropdown.options[dropdown.value].text);
            Engine.RunFrame(0.02f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(3).IsName("Dab"));
            // While Dab plays, both hand IK targets are on, slot 4 is hidden and the dropdown is
            // locked.
            Assert.Equal((true, true, false, false), (_player.handIKL.gameObject.activeSelf, _player.handIKR.gameObject.activeSelf, _player.Cosmetics[4].activeSelf, dropdown.interactable));

            Engine.RunFrame(1f);
            // One long frame and then a short one. Afterwards the player is in ShowcaseSet, with
            // all four of those values reversed and action back to None.
            Engine.RunFrame(0.02f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(3).IsName("ShowcaseSet"));
            Assert.Equal((false, false, true, true), (_player.handIKL.gameObject.activeSelf, _player.handIKR.gameObject.activeSelf, _player.Cosmetics[4].activeSelf, dropdown.interactable));
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.None, _anim.GetInteger("action"));
        }

        [Fact]
        public void TogglesDriveTheCosmeticsAndArmorWithSlotFourOffWhileShowcasing()
        {
            Click("Close Start Menu");
            Toggle("Cape");
            Toggle("Backpack");
            Toggle("Armor");
            Assert.True(_player.Cosmetics[1].activeSelf);
            Assert.True(_player.Cosmetics[4].activeSelf);
            // Armor on sets material 2's _Cutoff to 0.1. Turning it off below sets it to 1.
            Assert.Equal(0.1f, _player._playerSkinnedMeshRenderer.materials[2].GetFloat("_Cutoff"));

            // Even a Dab played directly on the Animator hides slot 4, while the cape in slot 1
            // stays shown.
            _anim.Play("Dab");
            Engine.RunFrame(0.02f);
            Assert.True(_player.Cosmetics[1].activeSelf);
            Assert.False(_player.Cosmetics[4].activeSelf);

            Toggle("Armor");
            Assert.Equal(1f, _player._playerSkinnedMeshRenderer.materials[2].GetFloat("_Cutoff"));
        }

        [Fact]
        public void ThePortalGunShowsItsPortalAndTheSkateboardTheSkateLayer()
        {
            Click("Close Start Menu");
            Toggle("Portal Gun");
            Toggle("Skateboard");
            // The reference is kept because Unity's GameObject.Find does not return inactive
            // objects, so the later check has to use activeSelf.
            GameObject portal = GameObject.Find("Portal");
            Assert.NotNull(portal);
            Assert.Equal(1f, _anim.GetLayerWeight(1));

            Toggle("Portal Gun");
            Toggle("Skateboard");
            Assert.False(portal.activeSelf);
            Assert.Equal(0f, _anim.GetLayerWeight(1));
        }

        [Fact]
        public void TheDropdownListOpensWhereItWasLastLeft()
        {
            Click("Close Start Menu");
            // The list template is inactive, hence the search that includes inactive objects. Each
            // copy is made and shown the way an opened list would be.
            var template = Find<TMP_Dropdown>("Emotes").GetComponentsInChildren<DropdownLocationSetter>(true).Single();
            var list = Object.Instantiate(template, template.transform.parent);
            list.gameObject.SetActive(true);
            Assert.Equal("(-10, 0, 0)", list.transform.position.ToString());

            list.transform.localPosition = new Vector3(3, 4, 0);
            Object.Destroy(list.gameObject);
            // Unity carries out Destroy at the end of the frame, so a frame runs before the next
            // copy is made.
            Engine.RunFrame(0.02f);

            list = Object.Instantiate(template, template.transform.parent);
            list.gameObject.SetActive(true);
            // The next copy opens at y 4, where the destroyed one was left, rather than at 0.
            Assert.Equal("(-10, 4, 0)", list.transform.position.ToString());
        }

        [Fact]
        public void ThePlayerMovesOnTheAxesAndTheTeleporterSendsItToItsPoint()
        {
            Input.SetAxis("Horizontal", 1);
            Engine.RunFrame(0.02f);
            Input.SetAxis("Horizontal", 0);
            Engine.RunFrame(0.04f);
            Assert.Equal("(0.4, 0, 0)", _player.transform.position.ToString());

            _player.transform.position = new Vector3(5.1f, 0, 0);
            Engine.RunFrame(0.04f);
            // At 5.1 the player is left where it was put.
            Assert.Equal("(5.1, 0, 0)", _player.transform.position.ToString());

            _player.transform.position = new Vector3(0, 0, 0);
            Engine.RunFrame(0.02f);
            // The new collider sits at x 4.5, but a player at the origin is not touched by it.
            new GameObject("Rock", typeof(Collider2D)).transform.position = new Vector3(4.5f, 0, 0);
            Engine.RunFrame(0.02f);
            Assert.Equal("(0, 0, 0)", _player.transform.position.ToString());
            _player.transform.position = new Vector3(4.5f, 0, 0);
            Engine.RunFrame(0.02f);
            // Only when standing at 4.5 is the player moved to (-5, 0, 0).
            Assert.Equal("(-5, 0, 0)", _player.transform.position.ToString());
        }

        [Fact]
        public void PlayLoadsTheNextScene()
        {
            // The builder for index 1 must be registered before Play asks for that scene.
            SceneManager.RegisterScene(1, () => new GameObject("Next Scene"));
            Click("Play");
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(GameObject.Find("Next Scene"));
            // The demo scene's player is gone, so loading replaced the old scene rather than
            // adding to it.
            Assert.Null(GameObject.Find("Player"));
        }
    }
}
