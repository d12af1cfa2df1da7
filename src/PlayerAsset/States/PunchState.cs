/*
 * Gives its layer full weight while the punch state runs and clears it on exit. Entry caches the
 * PlayerAnimator, plays the punch sound and mirrors the model when facing left. Exit unmirrors it,
 * relying on the reference cached at entry.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class PunchState : StateMachineBehaviour
    {
        PlayerAnimator _playerAnimator;
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetLayerWeight(layerIndex, 1);
            _playerAnimator = animator.GetComponent<PlayerAnimator>();
            _playerAnimator.StartPunchInternal();
            if (!_playerAnimator.FacingRight())
                _playerAnimator.Mirror(-1);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetLayerWeight(layerIndex, 0);
            _playerAnimator.Mirror(1);
            _playerAnimator.EndPunchInternal();
        }
    }
}
