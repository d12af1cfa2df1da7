using MyBlocks.PlayerAsset;
using UnityEngine;

namespace MyBlocks
{
    /// <summary>
    /// An emote typed as /CommandKey: the Animator state its entity plays and the player animation.
    /// </summary>
    public class AnimationEmote : ScriptableObject
    {
        [SerializeField] private string _commandKey;
        [SerializeField] private string _animationStateName;
        [SerializeField] private PlayerAnimator.PlayerAnimation _playerEmote = PlayerAnimator.PlayerAnimation.None;

        public string CommandKey => _commandKey;
        public string AnimationStateName => _animationStateName;
        public PlayerAnimator.PlayerAnimation PlayerEmote => _playerEmote;
    }
}
