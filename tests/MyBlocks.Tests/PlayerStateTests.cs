/*
 * Checks the state behaviours of the player's Animator in the demo scene. Animator.Play runs a
 * state's entry at once, which is why many assertions follow Play with no frame in between. Other
 * checks run frames to reach exits, clip ends and timers. Effects are read from the player's
 * particle systems, its _gravity, its IK targets, its cosmetics and the clip on its AudioSource.
 */
using Host;
using MyBlocks.PlayerAsset;
using UnityEngine;
using Xunit;

namespace MyBlocks.Tests
{
    public class PlayerStateTests
    {
        private readonly PlayerAnimator _player;
        private readonly Animator _anim;
        private readonly AudioClip[] _sounds;
        private readonly AudioSource _source;

        public PlayerStateTests()
        {
            Engine.Reset();
            DemoScene.Build();
            Engine.RunFrame(0.02f);
            _player = GameObject.Find("Player").GetComponent<PlayerAnimator>();
            _anim = _player.GetComponent<Animator>();
            // The sounds array is read once. Each state is identified by the element that ends up
            // as the source's clip.
            _sounds = _player.GetComponent<SoundController>().sounds;
            _source = _player.GetComponent<AudioSource>();
        }

        [Fact]
        public void EmoteStatesPlayTheirParticlesAndSounds()
        {
            _anim.Play("Burn");
            Assert.True(_player._smoke.isPlaying);
            Assert.Same(_sounds[4], _source.clip);
            // Entering Burn sets _gravity to 77.5.
            Assert.Equal(77.5f, _player._gravity);

            _anim.Play("Sleep");
            Assert.True(_player._zzz.isPlaying);
            _anim.Play("Fart");
            Assert.True(_player._fart.isPlaying);
            _anim.Play("Eat");
            Assert.Same(_sounds[5], _source.clip);
            _anim.Play("Die");
            Assert.Same(_sounds[7], _source.clip);
            _anim.Play("Facepalm");
            // Facepalm enables only the left hand's IK target.
            Assert.Equal((true, false), (_player.handIKL.gameObject.activeSelf, _player.handIKR.gameObject.activeSelf));
        }

        [Fact]
        public void AJumpAppliesOnLeavingJumpAndASecondJumpHoldsDoubleJumpUntilItsClipEnds()
        {
            _player.OnPlayerJumped();
            Engine.RunFrame(0.02f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(0).IsName("Jump"));
            // While Jump plays, _gravity is 0. The name says the jump is applied only on leaving
            // the state.
            Assert.Equal(0f, _player._gravity);

            _player.OnPlayerJumped();
            Engine.RunFrame(0.02f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(0).IsName("DoubleJump"));
            // A second jump enters DoubleJump with _gravity 5 and jumpState 1, and plays sound 1.
            Assert.Equal((5f, 1), (_player._gravity, _anim.GetInteger("jumpState")));
            Assert.Same(_sounds[1], _source.clip);

            // After 1.1 s the clip has ended, and Idle is entered with jumpState reset to 0.
            Engine.RunFrame(1.1f);
            Assert.True(_anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            Assert.Equal(0, _anim.GetInteger("jumpState"));
        }

        [Fact]
        public void IdleResetsTheIdleTimerOnEntryAndWhileSkating()
        {
            _anim.Play("Jump");
            // 0.92 s in Jump builds "idling" past 0.9, which shows the timer counts outside Idle
            // as well.
            Engine.RunFrame(0.9f);
            Engine.RunFrame(0.02f);
            Assert.True(_anim.GetFloat("idling") > 0.9f);

            // The jump's clip ends and Idle is entered.
            Engine.RunFrame(0.2f);
            Engine.RunFrame(0.02f);
            Assert.Equal(0f, _anim.GetFloat("idling"));

            _player.SetSkateLayerWeightOn(true);
            // Two 1 s frames on the skate layer leave "idling" at 0, so skating resets it every
            // frame.
            Engine.RunFrame(1f);
            Engine.RunFrame(1f);
            Assert.Equal(0f, _anim.GetFloat("idling"));
        }

        [Fact]
        public void EnableToolShowsItsCosmeticWhileTheStateLasts()
        {
            _anim.Play("SwingSword");
            // Cosmetic 2 is the sword. It is shown only while SwingSword lasts.
            Assert.True(_player.Cosmetics[2].activeSelf);
            _anim.Play("Idle");
            Assert.False(_player.Cosmetics[2].activeSelf);
        }

        [Fact]
        public void PunchHoldsItsLayerAndMirrorsAPlayerFacingLeft()
        {
            _player.FaceLeft();
            _anim.Play("Punch");
            // Entering Punch sets layer 2 to full weight. A player facing left is mirrored with
            // localScale.x set to -1, and both are undone in Halt.
            Assert.Equal(1f, _anim.GetLayerWeight(2));
            Assert.Equal(-1f, _player.transform.localScale.x);
            Assert.Same(_sounds[6], _source.clip);

            _anim.Play("Halt");
            Assert.Equal(0f, _anim.GetLayerWeight(2));
            Assert.Equal(1f, _player.transform.localScale.x);
        }

        [Fact]
        public void PortalTurnsSidewaysAndOnExitTurnsBackAndReappears()
        {
            _player.Disappear();
            _anim.Play("Portal");
            // Portal turns the player to 90°. ShowcaseReset turns it back to 135° and reactivates
            // the root that Disappear hid.
            Assert.Equal(90f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.Same(_sounds[8], _source.clip);

            _anim.Play("ShowcaseReset");
            Assert.Equal(135f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.True(_player.root.gameObject.activeSelf);

            // Of the reset states, only Feeder clears the action on entry.
            _anim.SetInteger("action", (int)PlayerAnimator.PlayerAnimation.Dab);
            _anim.Play("Feeder");
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.None, _anim.GetInteger("action"));
        }
    }
}
