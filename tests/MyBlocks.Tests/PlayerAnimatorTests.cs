/*
 * Drives the demo scene's PlayerAnimator frame by frame and reads the Animator's parameters and
 * states, the transform and the sound components. The constructor resets the engine, builds the
 * scene and runs one frame so the player's components have started. AddBody gives the player a
 * rigidbody whose velocity feeds the animator. Each test then calls a PlayerAnimator method and
 * checks the result after Engine.RunFrame or at once.
 */
using System;
using System.IO;
using Host;
using MyBlocks.PlayerAsset;
using MyBlocks.VoxelPhysics;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class PlayerAnimatorTests
    {
        private readonly PlayerAnimator _player;
        private readonly Animator _anim;

        public PlayerAnimatorTests()
        {
            Engine.Reset();
            DemoScene.Build();
            Engine.RunFrame(0.02f);
            _player = GameObject.Find("Player").GetComponent<PlayerAnimator>();
            _anim = _player.GetComponent<Animator>();
        }

        /// <summary>
        /// Adds a body and stores it in the private _rigidbody field, because the animator reads
        /// velocity only from that field.
        /// </summary>
        private VoxelRigidbody AddBody(Vector2 velocity)
        {
            var body = _player.gameObject.AddComponent<VoxelRigidbody>();
            body.SetVelocity(velocity);
            _player.SetField("_rigidbody", body);
            return body;
        }

        [Fact]
        public void EachFrameSetsTheAnimatorParametersFromThePlayersState()
        {
            // The velocity (6, 8) has magnitude 10, so "vertical" is expected to be 8 / 10 = 0.8.
            AddBody(new Vector2(6, 8));
            _player.OnPlayerJumped();
            // One 0.5 s frame is long enough to check "normalized" at 0.5.
            Engine.RunFrame(0.5f);

            Assert.False(_anim.GetBool("grounded"));
            Assert.True(_anim.GetBool("jump"));
            Assert.Equal(2f, _anim.GetFloat("velocity"));
            Assert.Equal(0.8f, _anim.GetFloat("vertical"), 3);
            Assert.Equal(0f, _anim.GetFloat("pause"));
            Assert.Equal(0.5f, _anim.GetFloat("normalized"), 3);
            Assert.False(_anim.GetBool("skating"));

            // Turning the skate layer on is expected to clear "jump" and set "skating" by the next
            // frame.
            _player.SetSkateLayerWeightOn(true);
            Engine.RunFrame(0.02f);
            Assert.False(_anim.GetBool("jump"));
            Assert.True(_anim.GetBool("skating"));
        }

        [Fact]
        public void FacingFollowsThePlayerAndTurnsFurtherLeftOnTheSkateLayer()
        {
            // Moving left at (-3, 0) yaws the player to 225°, which mirrors the 135° used when
            // facing right.
            VoxelRigidbody body = AddBody(new Vector2(-3, 0));
            Engine.RunFrame(0.02f);
            Assert.Equal(225f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.False(_player.FacingRight());

            _player.SetSkateLayerWeightOn(true);
            Engine.RunFrame(0.02f);
            // The skate layer adds 100° to the left-facing yaw: 225 + 100 = 325.
            Assert.Equal(325f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.False(_player.FacingRight());

            body.SetVelocity(new Vector2(3, 0));
            Engine.RunFrame(0.02f);
            Assert.Equal(135f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.True(_player.FacingRight());
        }

        [Fact]
        public void APunchAimsUpLevelOrDownAndEndsAfterMaxPunchTime()
        {
            Vector3 hand = _player.HAND.transform.position;
            // Offsets from the hand pick the punch direction: 0.5 up gives 0 (up), 0.1 gives 1
            // (level) and -0.5 gives 2 (down).
            _player.StartPunch(hand + new Vector3(1, 0.5f, 0));
            Assert.Equal(0, _anim.GetInteger("punchDirection"));
            _player.StartPunch(hand + new Vector3(1, 0.1f, 0));
            Assert.Equal(1, _anim.GetInteger("punchDirection"));
            _player.StartPunch(hand + new Vector3(1, -0.5f, 0));
            Assert.Equal(2, _anim.GetInteger("punchDirection"));

            // Layer 2 holds the punch.
            Engine.RunFrame(0.4f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(2).IsName("Punch"));
            Engine.RunFrame(0.02f);
            // At 0.42 s the hand is still shown. After two more frames, at 0.48 s, it is hidden,
            // so the punch time ends between those two points.
            Assert.True(_player.HAND.activeSelf);
            Engine.RunFrame(0.04f);
            Engine.RunFrame(0.02f);
            Assert.False(_player.HAND.activeSelf);
            Engine.RunFrame(0.4f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(2).IsName("Halt"));
        }

        [Fact]
        public void CosmeticSlotsShowTheirObjectAndSlotThreeTheArmor()
        {
            // The body's armor is material 2 and the hand's is material 1. The armor is shown by
            // lowering _Cutoff.
            Material body = _player._playerSkinnedMeshRenderer.materials[2], hand = _player._handSkinnedMeshRenderer.materials[1];
            _player.ToggleCosmetics(1, true);
            _player.ToggleCosmetics(3, true);
            // Slot 3 has a GameObject of its own, but turning the slot on leaves that object
            // inactive and only sets a _Cutoff of 0.1 on both armor materials.
            _player.ToggleCosmetics(7, true);
            Assert.True(_player.Cosmetics[1].activeSelf);
            Assert.False(_player.Cosmetics[3].activeSelf);
            Assert.Equal(0.1f, body.GetFloat("_Cutoff"));
            Assert.Equal(0.1f, hand.GetFloat("_Cutoff"));

            _player.ToggleCosmetics(3, false);
            // Turning slot 3 off sets _Cutoff back to 1 on both materials.
            Assert.Equal(1f, body.GetFloat("_Cutoff"));
            Assert.Equal(1f, hand.GetFloat("_Cutoff"));

            // A model without a punch hand renderer still starts and shows the body's armor.
            _player._handSkinnedMeshRenderer = null;
            // The clone copies the null hand renderer. The frame lets it start, and its body armor
            // must still work.
            PlayerAnimator handless = UnityEngine.Object.Instantiate(_player);
            Engine.RunFrame(0.02f);
            handless.ToggleCosmetics(3, true);
            Assert.Equal(0.1f, handless._playerSkinnedMeshRenderer.materials[2].GetFloat("_Cutoff"));
        }

        [Fact]
        public void TheHandFollowsItsIkTargetAndACosmeticFourHiddenBeforeAnEmoteStaysHidden()
        {
            _player.Dab();
            _player.handIKL.position = new Vector3(1, 2, 0);
            Engine.RunFrame(0.02f);
            // The comparison uses Vector3.ToString, so it checks the bone's position only to that
            // string's rounding.
            Assert.Equal("(1, 2, 0)", _anim.GetBoneTransform(HumanBodyBones.LeftHand).position.ToString());

            _player.PlayAnimation(PlayerAnimator.PlayerAnimation.Fart);
            // Cosmetic 4 is hidden before the emote, so restoring after it must leave it hidden.
            _player.RestoreCosmetics();
            Assert.False(_player.Cosmetics[4].activeSelf);
        }

        [Fact]
        public void ASoundSlotPlaysItsClipAndAnIndexPastTheEndWarns()
        {
            var sounds = _player.GetComponent<SoundController>();
            var source = _player.GetComponent<AudioSource>();
            sounds.PlaySound(2);
            Assert.Same(sounds.sounds[2], source.clip);
            Assert.True(source.isPlaying);

            TextWriter console = Console.Out;
            var output = new StringWriter();
            // The console is swapped to catch the warning and is restored in finally, even if
            // PlaySound throws.
            Console.SetOut(output);
            try
            {
                sounds.PlaySound(9);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Warning: Sound effect index out of range.", output.ToString());
            // An index past the end of sounds only warns and leaves the earlier clip in place.
            Assert.Same(sounds.sounds[2], source.clip);
        }
    }
}
