/*
 * Holds "jumpState" at 1 while its state is active and sets it back to 0 on exit. On entry it also
 * calls Jump, which sets _gravity to the jump force and plays sound 1.
 */
using UnityEngine;

namespace MyBlocks.PlayerAsset.States
{
    public class DoubleJump : StateMachineBehaviour
    {
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetInteger("jumpState", 1);
            animator.GetComponent<PlayerAnimator>().Jump();
        }
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetInteger("jumpState", 0);
        }
    }
}
