using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class JumpState : StateMachineBehaviour
    {
        /// <summary>
        /// When its state exits, calls Jump, which sets _gravity to the jump force and plays sound
        /// 1.
        /// </summary>
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.GetComponent<PlayerAnimator>().Jump();
        }
    }
}
