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
            _sounds = _player.GetComponent<SoundController>().sounds;
            _source = _player.GetComponent<AudioSource>();
        }

        [Fact]
        public void DabTurnsOnBothHandIkTargetsAndFacepalmTheLeftOne()
        {
            _anim.Play("Dab");
            Assert.True(_player.handIKL.gameObject.activeSelf);
            Assert.True(_player.handIKR.gameObject.activeSelf);

            _player.RestoreCosmetics();
            _anim.Play("Facepalm");
            Assert.True(_player.handIKL.gameObject.activeSelf);
            Assert.False(_player.handIKR.gameObject.activeSelf);
        }

        [Fact]
        public void EmoteStatesPlayTheirParticlesAndSounds()
        {
            _anim.Play("Burn");
            Assert.True(_player._smoke.isPlaying);
            Assert.Same(_sounds[4], _source.clip);
            Assert.Equal(77.5f, _player._gravity);

            _anim.Play("Sleep");
            Assert.True(_player._zzz.isPlaying);
            _anim.Play("Fart");
            Assert.True(_player._fart.isPlaying);
            _anim.Play("Eat");
            Assert.Same(_sounds[5], _source.clip);
            _anim.Play("Die");
            Assert.Same(_sounds[7], _source.clip);
        }

        [Fact]
        public void JumpAppliesOnExitAndDoubleJumpHoldsJumpState()
        {
            _anim.Play("Jump");
            Assert.Equal(0f, _player._gravity);
            _anim.Play("Idle");
            Assert.Equal(5f, _player._gravity);
            Assert.Same(_sounds[1], _source.clip);

            _player._gravity = 0;
            _anim.Play("DoubleJump");
            Assert.Equal(1, _anim.GetInteger("jumpState"));
            Assert.Equal(5f, _player._gravity);
            _anim.Play("Idle");
            Assert.Equal(0, _anim.GetInteger("jumpState"));
        }

        [Fact]
        public void IdleResetsTheIdleTimerOnEntryAndWhileSkating()
        {
            _anim.Play("Jump");
            Engine.RunFrame(1f);
            Engine.RunFrame(1f);
            Assert.True(_anim.GetFloat("idling") > 1f);

            _anim.Play("Idle");
            Engine.RunFrame(1f);
            Assert.Equal(0f, _anim.GetFloat("idling"));

            _player.SetSkateLayerWeightOn(true);
            Engine.RunFrame(1f);
            Engine.RunFrame(1f);
            Assert.Equal(0f, _anim.GetFloat("idling"));
        }

        [Fact]
        public void EnableToolShowsItsCosmeticWhileTheStateLasts()
        {
            _anim.Play("SwingSword");
            Assert.True(_player.Cosmetics[2].activeSelf);
            _anim.Play("Idle");
            Assert.False(_player.Cosmetics[2].activeSelf);
        }

        [Fact]
        public void PunchHoldsItsLayerAndMirrorsAPlayerFacingLeft()
        {
            _player.FaceLeft();
            _anim.Play("Punch");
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
            Assert.Equal(90f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.Same(_sounds[8], _source.clip);

            _anim.Play("ShowcaseReset");
            Assert.Equal(135f, _player.transform.rotation.eulerAngles.y, 3);
            Assert.True(_player.root.gameObject.activeSelf);
        }

        [Fact]
        public void ShowcaseSetRaisesLayerThreeOnExitAndShowcaseResetDropsItAndRestores()
        {
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.None, _anim.GetInteger("action"));
            _player.ToggleCosmetics(4, true);
            _player.PlayAnimation(PlayerAnimator.PlayerAnimation.Dab);
            _anim.Play("Dab");
            Assert.True(_player.IsShowcasing());

            _anim.Play("ShowcaseReset");
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.Dab, _anim.GetInteger("action"));
            _anim.Play("ShowcaseSet");
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.None, _anim.GetInteger("action"));
            Assert.False(_player.IsShowcasing());
            Assert.True(_player.Cosmetics[4].activeSelf);
            Assert.False(_player.handIKL.gameObject.activeSelf);

            _anim.SetInteger("action", (int)PlayerAnimator.PlayerAnimation.Dab);
            _anim.Play("Feeder");
            Assert.Equal((int)PlayerAnimator.PlayerAnimation.None, _anim.GetInteger("action"));
        }
    }
}
